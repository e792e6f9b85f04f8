using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    /// <summary>
    /// The entry point Evaluate of a switch script: returns the switch's verdict.
    /// </summary>
    public class EvaluateSnippetVB : BaseCodeSnippet
    {
        public EvaluateSnippetVB(BaseScript script) : base(script)
        {
        }

        protected override string GetSnippedText()
        {
            return
                Indent + "Public Shared Function Evaluate(dataProvider As " + Script.DataProviderClass + ") As Boolean" + NewLine +
                Indent + Indent + "Return True" + NewLine +
                Indent + "End Function" + NewLine;
        }
    }
}
