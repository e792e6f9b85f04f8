using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    /// <summary>
    /// The entry point PreLoad of an import script: returns a preview of the data to import (null for none).
    /// </summary>
    public class PreLoadCodeSnippetCS : BaseCodeSnippet
    {
        public PreLoadCodeSnippetCS(BaseScript script) : base(script)
        {
        }

        protected override string GetSnippedText()
        {
            return
                Indent + "public static ApplicationLogic.DatabaseWrapper.TableUtility.PreviewTable PreLoad(" + Script.DataProviderClass + " dataProvider)" + NewLine +
                Indent + "{" + NewLine +
                Indent + Indent + "return null;" + NewLine +
                Indent + "}" + NewLine;
        }
    }
}
