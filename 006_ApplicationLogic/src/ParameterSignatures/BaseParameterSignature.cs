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
