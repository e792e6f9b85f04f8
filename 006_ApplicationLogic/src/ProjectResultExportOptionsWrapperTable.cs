/*
 * Wraps a table export setup for editing: the constructor stores the result of
 * CloneFactory.GetClone for the given setup, and Type reads and writes that stored object, while
 * Setup is hidden from property grids.
 */
using ApplicationLogic.Helper;
using System.ComponentModel;

namespace ApplicationLogic
{
    public class ProjectResultExportOptionsWrapperTable
    {
        private ProjectResultExportSetupTable _setup;

        [Browsable(false)]
        public ProjectResultExportSetupTable Setup => _setup;

        public ProjectResultExportSetupTableType Type
        {
            get => _setup.Type;
            set => _setup.Type = value;
        }

        public ProjectResultExportOptionsWrapperTable(ProjectResultExportSetupTable setup)
        {
            _setup = CloneFactory<ProjectResultExportSetupTable>.GetClone(setup);
        }
    }
}
