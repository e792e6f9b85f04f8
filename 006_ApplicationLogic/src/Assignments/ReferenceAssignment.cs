using System;

namespace ApplicationLogic.Assignments
{
    [Serializable]
    public class ReferenceAssignment : BaseAssignment
    {
        public PropertyReference Reference { get; set; }

        public ReferenceAssignment()
        {
        }

        public ReferenceAssignment(PropertyReference reference, Project project)
        {
            Reference = reference;
            Project = project;
        }
    }
}
