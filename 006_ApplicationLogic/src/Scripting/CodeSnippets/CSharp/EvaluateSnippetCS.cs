using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    /// <summary>
    /// The entry point Evaluate of a switch script: returns the switch's verdict.
    /// </summary>
    public class EvaluateSnippetCS : BaseCodeSnippet
    {
        public EvaluateSnippetCS(BaseScript script) : base(script)
        {
        }

        protected override string GetSnippedText()
        {
            return
                Indent + "public static bool Evaluate(" + Script.DataProviderClass + " dataProvider)" + NewLine +
                Indent + "{" + NewLine +
                Indent + Indent + "return true;" + NewLine +
                Indent + "}" + NewLine;
        }
    }
}
