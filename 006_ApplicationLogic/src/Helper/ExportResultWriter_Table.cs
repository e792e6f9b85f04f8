using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using System;

namespace ApplicationLogic.Helper
{
    public static class ExportResultWriter_Table
    {
        /// <summary>Writes the table (CSV, JSON or .oabk, zipped on demand) and returns the path written.</summary>
        public static string WriteExportFile(TableReferenceResult tableResult, AppNodeHandler appNode, Project project, BaseResultResultExportWrapper exportWrapper, ProjectResultExportSetupTable setup, string targetFile, BaseNonCancelableTask task)
        {
            throw new NotImplementedException();
        }
    }
}
