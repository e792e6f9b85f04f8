using ApplicationLogic.DataObjects;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.Assignments
{
    /// <summary>
    /// Gives a parameter its value: a data object (ValueAssignment) or a reference to another
    /// node's result (ReferenceAssignment).
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ValueAssignment))]
    [XmlInclude(typeof(ReferenceAssignment))]
    public abstract class BaseAssignment
    {
        public BaseDataObject DataObject { get; set; }

        [XmlIgnore]
        public Project Project { get; set; }

        /// <summary>The assigned value: a data object, or a list of data objects.</summary>
        [XmlIgnore]
        public virtual object AssignedValue => throw new NotImplementedException();

        [XmlIgnore]
        public virtual BaseDataObject FirstAssignedDataObject => throw new NotImplementedException();
    }
}
