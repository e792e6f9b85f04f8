using System;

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
    }
}
