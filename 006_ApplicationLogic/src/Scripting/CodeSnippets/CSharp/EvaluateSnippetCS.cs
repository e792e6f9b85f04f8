using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class EvaluateSnippetCS : BaseCodeSnippet
    {
        public EvaluateSnippetCS(BaseScript script) : base(script)
        {
        }
    }
}
