/*
 * Describes a plain-text export, always written as .txt, and builds its info text for the user.
 * GetMetaDataInfo starts from the base class text, then adds the extension, the character length,
 * the row count and the resolved target path, one per line. Length and RowCount are runtime values
 * that XmlSerializer skips.
 */
using ApplicationLogic.DataObjects.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ApplicationLogic
{
    [Serializable]
    public class ProjectResultExportSetupText: ProjectResultExportSetupBase
    {

        [XmlIgnore]
        public int Length { get; set; }
        [XmlIgnore]
        public int RowCount { get; set; }

        public ProjectResultExportSetupText()
        {
        }

        public override string GetExtension()
        {
            // With CompressAfterExport set the result is ".txt.zip".
            return ".txt" + (CompressAfterExport ? ".zip" : string.Empty);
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
            // A length of zero is left out of the text.
            if (this.Length > 0)
            {
                lines.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoLengthChars, Length));
            }
            // Unlike Length, a row count of zero is still listed; only negative values are
            // skipped.
            if (this.RowCount >= 0)
            {
                lines.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoRowCount, RowCount));
            }
            string target = GetResolvedTargetFilePath(project, res);
            if (!string.IsNullOrWhiteSpace(target))
            {
                lines.Add(string.Empty);
                lines.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoTargetPath, target));
            }

            // Trim removes the blank separator line at the start when the base text was empty.
            return lines.Count > 0 ? string.Join("\r\n", lines).Trim() : string.Empty;

        }



    }
}
