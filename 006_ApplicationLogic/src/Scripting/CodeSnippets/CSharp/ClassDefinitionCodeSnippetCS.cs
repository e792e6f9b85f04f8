using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    public class ClassDefinitionCodeSnippetCS : BaseCodeSnippet
    {
        public ClassDefinitionCodeSnippetCS(string name, BaseScript script, params BaseCodeSnippet[] memberSnippets) : base(script)
        {
            throw new NotImplementedException();
        }
    }
}
