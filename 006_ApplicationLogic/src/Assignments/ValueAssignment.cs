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

        public ValueAssignment(BaseDataObject dataObject, Project project)
        {
            DataObject = dataObject;
            Project = project;
        }
    }
}
