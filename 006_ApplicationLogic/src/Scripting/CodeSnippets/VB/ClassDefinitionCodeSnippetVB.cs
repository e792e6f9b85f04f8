using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    /// <summary>
    /// The class "Script" the apps look up, in a region named after name, holding the member
    /// snippets in the order given.
    /// </summary>
    public class ClassDefinitionCodeSnippetVB : BaseCodeSnippet
    {
        private readonly string _name;
        private readonly BaseCodeSnippet[] _memberSnippets;

        public ClassDefinitionCodeSnippetVB(string name, BaseScript script, params BaseCodeSnippet[] memberSnippets) : base(script)
        {
            _name = name;
            _memberSnippets = memberSnippets ?? Array.Empty<BaseCodeSnippet>();
        }

        protected override string GetSnippedText()
        {
            string head = "#Region \"" + _name + "\"" + NewLine + "Public Class Script" + NewLine;
            string tail = "End Class" + NewLine + "#End Region" + NewLine;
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
