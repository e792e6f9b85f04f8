using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class RunSnippetCS : BaseCodeSnippet
    {
        public RunSnippetCS(BaseScript script) : base(script)
        {
        }
    }
}
