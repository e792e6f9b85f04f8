/*
 * Generates the starting source code for a script in VB or C#. The public constructor calls
 * GenerateSourceCode, which puts an import-reference block at the start of the text and inserts
 * after it a class definition built with Run and Evaluate snippets. Unlike the import and export
 * templates, it adds no extra import references, and it names CalculationDataProvider as its data
 * provider class.
 */
using System;
using ApplicationLogic.Scripting.Compiling;
using OAAppFrame.Attributes;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    /// <summary>
    /// Represents an SwitchScript
    /// </summary>
    [Serializable]
    public class SwitchScript : BaseScript
    {
        /// <summary>
        /// The DataProvider class for the script to create
        /// </summary>
        [ExcludeFromSignature]
        public override string DataProviderClass
        {
            get { return "CalculationDataProvider"; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected SwitchScript()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public SwitchScript(string name, SourceCodeLanguage language)
            : base(name, language)
        {
            // Generation runs at the end of construction, after the base constructor has received
            // the name and language. GenerateSourceCode switches on Language.
            GenerateSourceCode();
        }

        /// <summary>
        /// Generates the source code to a script, according to the script type
        /// </summary>
        protected override void GenerateSourceCode()
        {
            // Any language other than VB or C# matches no case, which leaves SourceCode as an
            // empty string.
            string strCode = "";
            switch (Language)
            {
                case SourceCodeLanguage.VB:
                    var vbRef = new CodeSnippets.VB.ImportReferenceSnippetVB(this);
                    strCode = vbRef.InsertSnipped(strCode, 0);
                    // Inserting at vbRef.SnippedLength places the class definition directly after
                    // the import block. The Evaluate snippet is passed where the import template
                    // passes PreLoad.
                    strCode = new CodeSnippets.VB.ClassDefinitionCodeSnippetVB("Class", this,
                        new CodeSnippets.VB.RunSnippetVB(this),
                        new CodeSnippets.VB.EvaluateSnippetVB(this)).InsertSnipped(strCode, vbRef.SnippedLength);
                    break;
                case SourceCodeLanguage.CSharp:
                    var cSharpRef = new CodeSnippets.CSharp.ImportReferenceSnippetCS(this);
                    strCode = cSharpRef.InsertSnipped(strCode, 0);
                    // The C# branch repeats the VB order with the C# snippet classes.
                    strCode = new CodeSnippets.CSharp.ClassDefinitionCodeSnippetCS("Class", this,
                        new CodeSnippets.CSharp.RunSnippetCS(this),
                        new CodeSnippets.CSharp.EvaluateSnippetCS(this)).InsertSnipped(strCode, cSharpRef.SnippedLength);
                    break;
            }
            SourceCode = strCode;
        }
    }
}
