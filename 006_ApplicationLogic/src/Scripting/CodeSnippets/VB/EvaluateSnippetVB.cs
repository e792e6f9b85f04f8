using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class EvaluateSnippetVB : BaseCodeSnippet
    {
        public EvaluateSnippetVB(BaseScript script) : base(script)
        {
        }
    }
}
