/*
 * Represents a resource pool entry for an .oaan file; it shows the "tree" image key and reports
 * BranchCopy as its insert kind.
 */
using System.Xml.Serialization;

namespace ApplicationLogic.ResourcePools.Entries
{
    public class AnalysisResourceFile : BaseResourceFile
    {
        public AnalysisResourceFile(string file, BaseResourceFolder folder) : base(file, folder) { }

        public override string GetImageKey()
        {
            return "tree";
        }

        public override ResourceInsertKind InsertKind
        {
            get
            {
                return ResourceInsertKind.BranchCopy;
            }
        }
    }
}
