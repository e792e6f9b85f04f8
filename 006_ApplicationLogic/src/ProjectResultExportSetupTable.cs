/*
 * Describes a table export: which format to write, the file extension that follows from it, and a
 * multi-line info text for the user. GetExtension picks the extension from Type and
 * CompressAfterExport. GetMetaDataInfo appends that extension, the type, the table size and the
 * resolved target path to the base class text. DimensionCols, DimensionRows and Headers are
 * runtime values that XmlSerializer skips.
 */
using ApplicationLogic.DataObjects.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ApplicationLogic
{
    [Serializable]
    public class ProjectResultExportSetupTable : ProjectResultExportSetupBase
    {
        public ProjectResultExportSetupTableType Type { get; set; } = ProjectResultExportSetupTableType.OATable;

        /// <summary>
        /// Example: Type CSV with CompressAfterExport true gives ".csv.zip"; a Type value outside
        /// the three cases leaves the first part empty, giving ".zip" or "".
        /// </summary>
        public override string GetExtension()
        {
            string ext = string.Empty;
            switch (Type)
            {
                case ProjectResultExportSetupTableType.OATable: ext = ".oabk"; break;
                case ProjectResultExportSetupTableType.CSV: ext = ".csv"; break;
                case ProjectResultExportSetupTableType.JSON: ext = ".json"; break;
            }
            return ext + (CompressAfterExport ? ".zip" : string.Empty);
        }
        [XmlIgnore]
        public int DimensionCols { get; set; }
        [XmlIgnore]
        public int DimensionRows { get; set; }
        [XmlIgnore]
        public string FileExtension => this.GetExtension();
        
        [XmlIgnore]
        public List<string> Headers { get; set; } = new List<string>();   

        public ProjectResultExportSetupTable()
        {
        }

        public override string GetMetaDataInfo(Project project, BaseResult? res)
        {
            string baseInfo = base.GetMetaDataInfo(project, res);
            List<string> lines = new List<string>();

            if (!string.IsNullOrWhiteSpace(baseInfo))
            {
                lines.Add(baseInfo);
            }

            lines.Add(string.Empty);
            lines.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoExtension, GetExtension()));
            lines.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoType, Type));
            // The size line is added when either count is positive, so 5 columns and 0 rows still
            // adds it.
            if (this.DimensionCols > 0||this.DimensionRows>0)
            {
                lines.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T2_ProjectResultExportMetaInfoTableDimensions, DimensionCols, DimensionRows));
            }
            string target = GetResolvedTargetFilePath(project, res);
            if (!string.IsNullOrWhiteSpace(target))
            {
                lines.Add(string.Empty);
                lines.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoTargetPath, target));
            }

            // Trim drops the leading blank line that remains when the base text was empty.
            return lines.Count > 0 ? string.Join("\r\n", lines).Trim() : string.Empty;
        }
    }
}
