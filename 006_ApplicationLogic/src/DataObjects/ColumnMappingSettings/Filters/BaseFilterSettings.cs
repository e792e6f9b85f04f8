using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    /// <summary>
    /// How a mapped column is filtered; one kind per column type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TextFilterSettings))]
    [XmlInclude(typeof(LongFilterSettings))]
    [XmlInclude(typeof(DecimalFilterSettings))]
    [XmlInclude(typeof(DateFilterSettings))]
    [XmlInclude(typeof(TimeFilterSettings))]
    [XmlInclude(typeof(BoolFilterSettings))]
    [XmlInclude(typeof(NumberFilterSettings))]
    public abstract class BaseFilterSettings
    {
        /// <summary>
        /// What the column is compared with: a value assignment holding the compared value (as the
        /// project files have kept it since version 1.1), or a reference assignment when the value
        /// comes from another node.
        /// </summary>
        public Assignments.BaseAssignment Assignment { get; set; }

        /// <summary>The value of a value assignment, null otherwise.</summary>
        protected object CompareDataObjectValue => (Assignment as Assignments.ValueAssignment)?.DataObject?.Value;

        /// <summary>Replaces the assignment by a value assignment holding the data object.</summary>
        protected void SetCompareDataObject(BaseDataObject dataObject)
        {
            Assignment = new Assignments.ValueAssignment(dataObject, Assignment?.Project);
        }
    }
}
