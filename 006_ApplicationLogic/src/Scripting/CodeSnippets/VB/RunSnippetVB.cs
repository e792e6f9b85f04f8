using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class RunSnippetVB : BaseCodeSnippet
    {
        public RunSnippetVB(BaseScript script) : base(script)
        {
        }
    }
}
