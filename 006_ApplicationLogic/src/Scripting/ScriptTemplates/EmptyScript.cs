using ApplicationLogic.Scripting.Compiling;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    /// <summary>
    /// Represents an EmptyScript
    /// </summary>
    public class EmptyScript : BaseScript
    {
        /// <summary>
        /// The DataProvider class for the script to create
        /// </summary>
        public override string DataProviderClass
        {
            // Shares the calculation provider with SwitchScript; the two differ only in the
            // members they generate.
            get { return "CalculationDataProvider"; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected EmptyScript()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public EmptyScript(string name, SourceCodeLanguage language)
            : base(name, language)
        {
            // Runs after the base constructor, so Language is already set. The protected
            // constructor generates no source.
            GenerateSourceCode();
        }

        /// <summary>
        /// Generates the source code to a script, according to the script type
        /// </summary>
        protected override void GenerateSourceCode()
        {
            string strCode = "";
            // A Language other than VB or CSharp matches no case, so SourceCode is set to an empty
            // string.
            switch (Language)
            {
                case SourceCodeLanguage.VB:
                    var vbRef = new CodeSnippets.VB.ImportReferenceSnippetVB(this);
                    strCode = vbRef.InsertSnipped(strCode, 0);
                    // The class is inserted at the import snippet's length, right after the
                    // imports, so the imports must go in first. No member snippets are passed.
                    strCode = new CodeSnippets.VB.ClassDefinitionCodeSnippetVB("Class", this).InsertSnipped(strCode, vbRef.SnippedLength);
                    break;
                case SourceCodeLanguage.CSharp:
                    var cSharpRef = new CodeSnippets.CSharp.ImportReferenceSnippetCS(this);
                    strCode = cSharpRef.InsertSnipped(strCode, 0);
                    strCode = new CodeSnippets.CSharp.ClassDefinitionCodeSnippetCS("Class", this).InsertSnipped(strCode, cSharpRef.SnippedLength);
                    break;
            }
            this.SourceCode = strCode;
        }
    }
}
