using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class PreLoadCodeSnippetVB : BaseCodeSnippet
    {
        public PreLoadCodeSnippetVB(BaseScript script) : base(script)
        {
        }
    }
}
