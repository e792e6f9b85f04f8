using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    /// <summary>
    /// The class "Script" the apps look up, in a region named after name, holding the member
    /// snippets in the order given.
    /// </summary>
    public class ClassDefinitionCodeSnippetCS : BaseCodeSnippet
    {
        private readonly string _name;
        private readonly BaseCodeSnippet[] _memberSnippets;

        public ClassDefinitionCodeSnippetCS(string name, BaseScript script, params BaseCodeSnippet[] memberSnippets) : base(script)
        {
            _name = name;
            _memberSnippets = memberSnippets ?? Array.Empty<BaseCodeSnippet>();
        }

        protected override string GetSnippedText()
        {
            string head = "#region " + _name + NewLine + "public class Script" + NewLine + "{" + NewLine;
            string tail = "}" + NewLine + "#endregion" + NewLine;
            string code = head + tail;
            int position = head.Length;
            for (int i = 0; i < _memberSnippets.Length; i++)
            {
                // Members are separated by an empty line.
                if (i > 0)
                {
                    code = code.Insert(position, NewLine);
                    position += NewLine.Length;
                }
                code = _memberSnippets[i].InsertSnipped(code, position);
                position += _memberSnippets[i].SnippedLength;
            }
            return code;
        }
    }
}
