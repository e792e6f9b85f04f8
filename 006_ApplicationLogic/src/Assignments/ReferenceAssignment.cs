using ApplicationLogic.DataObjects;
using ApplicationLogic.ParameterSignatures;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ApplicationLogic.Assignments
{
    [Serializable]
    public class ReferenceAssignment : BaseAssignment
    {
        public AppNodeReference Reference { get; set; }

        public ReferenceAssignment()
        {
        }

        public ReferenceAssignment(AppNodeReference reference, Project project)
        {
            Reference = reference;
            Project = project;
        }

        /// <summary>
        /// What the reference points at in the project: the data object of the named result (else
        /// of the property), or the value(s) of the named parameter (its optional value when it is
        /// optional and unassigned, a list when it holds more than one). Null when there is nothing.
        /// </summary>
        [XmlIgnore]
        public override object AssignedValue
        {
            get
            {
                switch (Reference)
                {
                    case PropertyReference property:
                        return (object)property.GetCorrespondingResult(Project)?.DataObject ?? property.GetCorrespondingProperty(Project);
                    case ParameterReference parameter:
                        return ValueOf(parameter.GetParameterSignature(Project));
                    default:
                        return null;
                }
            }
        }

        private static object ValueOf(BaseParameterSignature signature)
        {
            if (signature == null)
            {
                return null;
            }
            if (!signature.IsAssigned)
            {
                return signature.IsOptional ? signature.OptionalValue : null;
            }
            List<BaseDataObject> values = new List<BaseDataObject>();
            foreach (BaseAssignment assignment in signature.Assignments)
            {
                object value = assignment?.AssignedValue;
                if (value is List<BaseDataObject> list)
                {
                    values.AddRange(list);
                }
                else if (value is BaseDataObject dataObject)
                {
                    values.Add(dataObject);
                }
            }
            if (values.Count == 0)
            {
                return null;
            }
            return values.Count == 1 ? values[0] : values;
        }
    }
}
