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
        /// signature.
        /// </summary>
        public ValueAssignment(ParameterSignatures.BaseParameterSignature signature, Project project)
        {
            throw new NotImplementedException();
        }

        public ValueAssignment(BaseDataObject dataObject, Project project)
        {
            DataObject = dataObject;
            Project = project;
        }
    }
}
