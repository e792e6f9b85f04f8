using ApplicationLogic.DataObjects;
using System;
using System.Collections.Generic;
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
        public virtual object AssignedValue => DataObject;

        /// <summary>The assigned data object, or the first of a list; null when there is none.</summary>
        [XmlIgnore]
        public virtual BaseDataObject FirstAssignedDataObject
        {
            get
            {
                object value = AssignedValue;
                if (value is List<BaseDataObject> list)
                {
                    return list.Count > 0 ? list[0] : null;
                }
                return value as BaseDataObject;
            }
        }
    }
}
