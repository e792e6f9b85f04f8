using ApplicationLogic.DataObjects.Results;
using System;

namespace ApplicationLogic.Helper
{
    public static class ExportResultWriter_Text
    {
        /// <summary>Writes the text to the target file and returns the path written.</summary>
        public static string WriteTextFile(TextResult textResult, ProjectResultExportSetupText setup, string targetFile, string content)
        {
            throw new NotImplementedException();
        }
    }
}
