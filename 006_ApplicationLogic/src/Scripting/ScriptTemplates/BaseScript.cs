using ApplicationLogic.Scripting.Compiling;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    /// <summary>
    /// A script of an app: its name, language, source and the namespaces it imports. The source
    /// is stored in EncrypredSourceCode as plain text (the original encryption of that field is
    /// not part of this repository).
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(EmptyScript))]
    [XmlInclude(typeof(CalculationScript))]
    [XmlInclude(typeof(ImportScript))]
    [XmlInclude(typeof(ExportScript))]
    [XmlInclude(typeof(SwitchScript))]
    [XmlInclude(typeof(FunctionCallerScript))]
    public abstract class BaseScript
    {
        public string Name { get; set; }

        public SourceCodeLanguage Language { get; set; }

        public List<ImportReference> ImportReferences { get; set; } = new List<ImportReference>();

        [XmlIgnore]
        public string SourceCode { get; set; } = string.Empty;

        /// <summary>
        /// The stored form of SourceCode.
        /// </summary>
        public string EncrypredSourceCode
        {
            get => SourceCode;
            set => SourceCode = value;
        }

        protected BaseScript()
        {
        }

        protected BaseScript(string name, SourceCodeLanguage language)
        {
            Name = name;
            Language = language;
            foreach (string nameSpace in new[] { "System", "System.Collections.Generic", "System.Linq", "System.Text", "ApplicationLogic", "ApplicationLogic.Apps.DataProviders", "ApplicationLogic.DataObjects", "ApplicationLogic.DatabaseWrapper", "ApplicationLogic.DatabaseWrapper.Columns" })
            {
                ImportReferences.Add(new ImportReference(nameSpace));
            }
        }

        /// <summary>The data provider class the script's Run receives.</summary>
        public abstract string DataProviderClass { get; }

        /// <summary>
        /// Generates the source code of the script: the import references, then the class with
        /// the Run entry point over DataProviderClass. Any Language besides VB and CSharp yields
        /// an empty SourceCode.
        /// </summary>
        protected virtual void GenerateSourceCode()
        {
            string strCode = "";
            switch (Language)
            {
                case SourceCodeLanguage.VB:
                    var vbRef = new CodeSnippets.VB.ImportReferenceSnippetVB(this);
                    strCode = vbRef.InsertSnipped(strCode, 0);
                    strCode = new CodeSnippets.VB.ClassDefinitionCodeSnippetVB("Class", this,
                        new CodeSnippets.VB.RunSnippetVB(this)).InsertSnipped(strCode, vbRef.SnippedLength);
                    break;
                case SourceCodeLanguage.CSharp:
                    var cSharpRef = new CodeSnippets.CSharp.ImportReferenceSnippetCS(this);
                    strCode = cSharpRef.InsertSnipped(strCode, 0);
                    strCode = new CodeSnippets.CSharp.ClassDefinitionCodeSnippetCS("Class", this,
                        new CodeSnippets.CSharp.RunSnippetCS(this)).InsertSnipped(strCode, cSharpRef.SnippedLength);
                    break;
            }
            SourceCode = strCode;
        }
    }
}
