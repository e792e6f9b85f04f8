using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class PreLoadCodeSnippetCS : BaseCodeSnippet
    {
        public PreLoadCodeSnippetCS(BaseScript script) : base(script)
        {
        }
    }
}
