using System;
using System.Collections.Generic;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Project information the command line prints and writes.
    /// </summary>
    public static class ProjectHelper
    {
        /// <summary>
        /// The project's parameters: "parameters" (lines for parameters.csv in service mode) and
        /// "cmdTemp" (command templates) as the command line writes them.
        /// </summary>
        public static Dictionary<string, object> GetProjectParameterInfoContent(Project prj, string forceMultiEntryDelim, bool isServiceMode, bool json_pretty)
        {
            throw new NotImplementedException();
        }
    }
}
