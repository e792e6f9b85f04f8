using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    public class ClassDefinitionCodeSnippetVB : BaseCodeSnippet
    {
        public ClassDefinitionCodeSnippetVB(string name, BaseScript script, params BaseCodeSnippet[] memberSnippets) : base(script)
        {
            throw new NotImplementedException();
        }
    }
}
