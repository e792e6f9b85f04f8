using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    /// <summary>
    /// The entry point Run, taking the script's data provider: called when the app executes.
    /// </summary>
    public class RunSnippetVB : BaseCodeSnippet
    {
        public RunSnippetVB(BaseScript script) : base(script)
        {
        }

        protected override string GetSnippedText()
        {
            return
                Indent + "Public Shared Sub Run(dataProvider As " + Script.DataProviderClass + ")" + NewLine +
                Indent + Indent + "' Your code here" + NewLine +
                Indent + "End Sub" + NewLine;
        }
    }
}
