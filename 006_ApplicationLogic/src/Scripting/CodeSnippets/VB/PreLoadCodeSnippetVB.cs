using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    /// <summary>
    /// The entry point PreLoad of an import script: returns a preview of the data to import (Nothing for none).
    /// </summary>
    public class PreLoadCodeSnippetVB : BaseCodeSnippet
    {
        public PreLoadCodeSnippetVB(BaseScript script) : base(script)
        {
        }

        protected override string GetSnippedText()
        {
            return
                Indent + "Public Shared Function PreLoad(dataProvider As " + Script.DataProviderClass + ") As ApplicationLogic.DatabaseWrapper.TableUtility.PreviewTable" + NewLine +
                Indent + Indent + "Return Nothing" + NewLine +
                Indent + "End Function" + NewLine;
        }
    }
}
