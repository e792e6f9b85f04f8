using ApplicationLogic.Exceptions;
using ApplicationLogic.Scripting.Compiling;
using OAAppFrame.Attributes;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    /// <summary>
    /// A script of an app: its name, language, source and the namespaces it imports. The source
    /// is stored in EncrypredSourceCode as Base64 of its UTF-8 text (the original encryption of
    /// that field is not part of this repository).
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
        [IncludeInSignature]
        public string Name { get; set; }

        [IncludeInSignature]
        public SourceCodeLanguage Language { get; set; }

        [IncludeInSignature]
        public List<ImportReference> ImportReferences { get; set; } = new List<ImportReference>();

        private string _SourceCode = string.Empty;
        private string _EncrypredSourceCode;

        [XmlIgnore]
        public string SourceCode
        {
            get => _SourceCode;
            set
            {
                _SourceCode = value ?? string.Empty;
                _EncrypredSourceCode = null;
            }
        }

        /// <summary>
        /// The stored form of SourceCode: Base64 of its UTF-8 text, as XML would turn the source's
        /// CRLF line breaks into LF. Kept until SourceCode changes, so it is the same string on
        /// every read. Sources stored by the original product (encrypted) can't be read.
        /// </summary>
        [IncludeInSignature]
        public string EncrypredSourceCode
        {
            get => _EncrypredSourceCode ??= Convert.ToBase64String(Encoding.UTF8.GetBytes(_SourceCode));
            set
            {
                try
                {
                    _SourceCode = string.IsNullOrEmpty(value) ? string.Empty : Encoding.UTF8.GetString(Convert.FromBase64String(value));
                }
                catch (FormatException ex)
                {
                    throw new OAException($"The source of script '{Name}' is not stored in the form this program writes (scripts encrypted by the original product can't be read).", 0, ex);
                }
                _EncrypredSourceCode = value;
            }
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
