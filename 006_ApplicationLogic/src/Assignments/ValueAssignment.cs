using ApplicationLogic.DataObjects;
using System;

namespace ApplicationLogic.Assignments
{
    [Serializable]
    public class ValueAssignment : BaseAssignment
    {
        public ValueAssignment()
        {
        }

        /// <summary>
        /// A new assignment with a fresh data object of the signature's kind, added to the
        /// signature. The data object stays null where the kind has none to make (an abstract
        /// or missing type).
        /// </summary>
        public ValueAssignment(ParameterSignatures.BaseParameterSignature signature, Project project)
        {
            Type type = signature.DataObjectType;
            if (type != null && !type.IsAbstract && typeof(BaseDataObject).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                DataObject = (BaseDataObject)Activator.CreateInstance(type);
            }
            Project = project;
            signature.AddAssignment(this);
        }

        public ValueAssignment(BaseDataObject dataObject, Project project)
        {
            DataObject = dataObject;
            Project = project;
        }
    }
}
