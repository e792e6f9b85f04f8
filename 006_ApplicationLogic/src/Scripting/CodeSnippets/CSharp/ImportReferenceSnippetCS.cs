using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class ImportReferenceSnippetCS : BaseCodeSnippet
    {
        public ImportReferenceSnippetCS(BaseScript script) : base(script)
        {
        }
    }
}
