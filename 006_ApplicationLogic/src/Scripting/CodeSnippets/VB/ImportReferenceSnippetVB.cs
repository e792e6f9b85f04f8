using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class ImportReferenceSnippetVB : BaseCodeSnippet
    {
        public ImportReferenceSnippetVB(BaseScript script) : base(script)
        {
        }
    }
}
