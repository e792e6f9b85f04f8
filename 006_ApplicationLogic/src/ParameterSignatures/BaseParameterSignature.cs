using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.Validation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// A parameter an app declares: its name, texts, flags, optional value and the assignments
    /// that give it its values.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DateParameterSignature))]
    [XmlInclude(typeof(TimeParameterSignature))]
    [XmlInclude(typeof(PasswordParameterSignature))]
    [XmlInclude(typeof(ValueListParameterSignature))]
    [XmlInclude(typeof(ChartParameterSignature))]
    [XmlInclude(typeof(ChartLayoutParameterSignature))]
    [XmlInclude(typeof(TableLayoutParameterSignature))]
    [XmlInclude(typeof(ColumnMappingParameterSignature))]
    public abstract class BaseParameterSignature
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        [XmlIgnore]
        public string DescriptionLocalized => throw new NotImplementedException();

        public bool IsOptional { get; set; }

        public bool IsHidden { get; set; }

        public bool IsArray { get; set; }

        /// <summary>Whether the value is sensitive (e.g. a password) and is not shown.</summary>
        public bool IsSensible { get; set; }

        public int MaxAssignments { get; set; } = 1;

        /// <summary>The data object type an assignment of this signature holds.</summary>
        [XmlIgnore]
        public virtual Type DataObjectType => throw new NotImplementedException();

        public bool UseAssignmentHistory { get; set; }

        public BaseDataObject OptionalValue { get; set; }

        public List<BaseAssignment> Assignments { get; set; } = new List<BaseAssignment>();

        [XmlIgnore]
        public bool IsAssigned => Assignments != null && Assignments.Count > 0;

        /// <summary>
        /// Assigns a value (a new value assignment) and gives its data object, or null when the
        /// value does not fit.
        /// </summary>
        public virtual BaseDataObject AssignValue(object value)
        {
            throw new NotImplementedException();
        }

        public void AddAssignment(BaseAssignment assignment)
        {
            throw new NotImplementedException();
        }

        public void RemoveAssignment(BaseAssignment assignment)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds the app nodes this signature's references depend on (with the call depth).
        /// </summary>
        public void FindDependencies(Project project, ref List<(int Call, Tree.AppNodeHandler Node)> found, int call)
        {
            throw new NotImplementedException();
        }

        public void RemoveAllAssignments()
        {
            Assignments.Clear();
        }

        /// <summary>The data object of the first assignment, null when nothing is assigned.</summary>
        public BaseDataObject GetAssignedDataObject()
        {
            throw new NotImplementedException();
        }

        public virtual ValidationStatus ValidateAssignments()
        {
            throw new NotImplementedException();
        }
    }
}
