/*
 * Generates the starting source code for a script that reads and writes data. The public
 * constructor adds three extra import references to the base script and then calls
 * GenerateSourceCode. That method builds the code text in VB or C# from an import-reference block,
 * followed by a class definition that carries Run and PreLoad snippets. The script names
 * ImportDataProvider as its data provider class.
 */
using System;
using ApplicationLogic.Scripting.Compiling;
using OAAppFrame.Attributes;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    /// <summary>
    /// Represents an ImportScript
    /// </summary>
    [Serializable]
    public class ImportScript : BaseScript
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected ImportScript()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public ImportScript(string name, SourceCodeLanguage language)
            : base(name, language)
        {
            //Add special references
            ImportReferences.Add(new ImportReference("ApplicationLogic.IOWrapper.Reader"));
            ImportReferences.Add(new ImportReference("ApplicationLogic.IOWrapper.Writer"));
            ImportReferences.Add(new ImportReference("System.Data"));

            // Generation runs only after the three references are added, so the snippets receive
            // this script with its full reference list in place.
            GenerateSourceCode();
        }

        /// <summary>
        /// Generates the source code to a script, according to the script type
        /// </summary>
        protected override void GenerateSourceCode()
        {
            // The text starts empty. For a language other than VB or C#, no case matches and
            // SourceCode ends up as an empty string.
            string strCode = "";
            switch (Language)
            {
                case SourceCodeLanguage.VB:
                    var vbRef = new CodeSnippets.VB.ImportReferenceSnippetVB(this);
                    // The import block is inserted at offset 0 of the empty string, so it forms
                    // the start of the code.
                    strCode = vbRef.InsertSnipped(strCode, 0);
                    // The class definition goes in at the import block's length, directly after
                    // that block, and the Run and PreLoad snippets are passed in with it.
                    strCode = new CodeSnippets.VB.ClassDefinitionCodeSnippetVB("Class", this,
                        new CodeSnippets.VB.RunSnippetVB(this),
                        new CodeSnippets.VB.PreLoadCodeSnippetVB(this)).InsertSnipped(strCode, vbRef.SnippedLength);
                    break;
                case SourceCodeLanguage.CSharp:
                    var cSharpRef = new CodeSnippets.CSharp.ImportReferenceSnippetCS(this);
                    strCode = cSharpRef.InsertSnipped(strCode, 0);
                    // This follows the same order as the VB branch, using the C# snippet classes.
                    strCode = new CodeSnippets.CSharp.ClassDefinitionCodeSnippetCS("Class", this,
                        new CodeSnippets.CSharp.RunSnippetCS(this),
                        new CodeSnippets.CSharp.PreLoadCodeSnippetCS(this)).InsertSnipped(strCode, cSharpRef.SnippedLength);
                    break;
            }
            this.SourceCode = strCode;
        }

        /// <summary>
        /// The DataProvider class for the script to create
        /// </summary>
        [ExcludeFromSignature]
        public override string DataProviderClass
        {
            get { return "ImportDataProvider"; }
        }
    }
}
