using ApplicationLogic.DataTypes.Validation;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic
{
    /// <summary>
    /// Base of the references between parts of a project. References are values: two references
    /// of the same type naming the same things are equal.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AppNodeReference))]
    [XmlInclude(typeof(ItemReference))]
    [XmlInclude(typeof(PropertyReference))]
    [XmlInclude(typeof(ParameterReference))]
    public abstract class BaseReference : IValidated
    {
        [XmlIgnore]
        public abstract bool IsNullReference { get; }

        public abstract ValidationStatus Validate(Project project);
    }
}
