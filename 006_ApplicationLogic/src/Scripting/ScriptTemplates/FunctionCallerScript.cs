using System;
using ApplicationLogic.Scripting.Compiling;
using ApplicationLogic.Scripting.CodeSnippets.CSharp;
using OAAppFrame.Attributes;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    /// <summary>
    /// Represents an FunctionCallerScript
    /// </summary>
    [Serializable]
    public class FunctionCallerScript : BaseScript
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected FunctionCallerScript()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public FunctionCallerScript(string name, SourceCodeLanguage language)
            : base(name, language)
        {
            // No extra import references and no GenerateSourceCode override: this script gets only
            // the base references and generator, unlike the import and export scripts.
            GenerateSourceCode();
        }

        /// <summary>
        /// The DataProvider class for the script to create
        /// </summary>
        [ExcludeFromSignature]
        public override string DataProviderClass
        {
            get { return "FunctionCallerDataProvider"; }
        }
    }
}
