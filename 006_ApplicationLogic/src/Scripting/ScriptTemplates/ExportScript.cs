using System;
using ApplicationLogic.Scripting.Compiling;
using OAAppFrame.Attributes;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    /// <summary>
    /// Represents an ExportScript
    /// </summary>
    [Serializable]
    public class ExportScript : BaseScript
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected ExportScript()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public ExportScript(string name, SourceCodeLanguage language)
            : base(name, language)
        {
            //Add special references
            ImportReferences.Add(new ImportReference("ApplicationLogic.IOWrapper.Reader"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.IOWrapper.Writer"));
            ImportReferences.Add(new ImportReference("System.Data"));

            // The references above must be added before this call, which builds SourceCode once
            // from the script's current state. There is no override here, so the base generator is
            // used.
            GenerateSourceCode();
        }

        /// <summary>
        /// The DataProvider class for the script to create
        /// </summary>
        [ExcludeFromSignature]
        public override string DataProviderClass
        {
            get { return "ExportDataProvider"; }
        }
    }
}
