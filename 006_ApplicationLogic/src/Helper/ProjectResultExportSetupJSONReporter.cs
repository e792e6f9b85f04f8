using System;
using System.Collections.Generic;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// The JSON report (catalogue) of a project's export result setups.
    /// </summary>
    public class ProjectResultExportSetupJSONReporter
    {
        private readonly List<ProjectResultExportSetupBase> _setups;
        private readonly Project _project;

        public ProjectResultExportSetupJSONReporter(List<ProjectResultExportSetupBase> setups, Project project)
        {
            _setups = setups;
            _project = project;
        }

        public string GetJSONReport()
        {
            throw new NotImplementedException();
        }
    }
}
