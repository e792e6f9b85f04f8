using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    /// <summary>
    /// The entry point Run, taking the script's data provider: called when the app executes.
    /// </summary>
    public class RunSnippetCS : BaseCodeSnippet
    {
        public RunSnippetCS(BaseScript script) : base(script)
        {
        }

        protected override string GetSnippedText()
        {
            return
                Indent + "public static void Run(" + Script.DataProviderClass + " dataProvider)" + NewLine +
                Indent + "{" + NewLine +
                Indent + Indent + "// Your code here" + NewLine +
                Indent + "}" + NewLine;
        }
    }
}
