using System;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// The export options of a result's setup as the table writer reads them.
    /// </summary>
    public class BaseResultResultExportWrapper
    {
        public ProjectResultExportSetupBase Setup { get; }

        public Project Project { get; }

        public BaseResultResultExportWrapper(ProjectResultExportSetupBase setup, Project project)
        {
            Setup = setup;
            Project = project;
        }
    }
}
