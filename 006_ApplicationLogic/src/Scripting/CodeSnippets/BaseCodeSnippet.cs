using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets
{
    /// <summary>
    /// A piece of generated script source that a template inserts into its code.
    /// </summary>
    public abstract class BaseCodeSnippet
    {
        /// <summary>The line break of generated source.</summary>
        protected const string NewLine = "\r\n";

        /// <summary>One level of indentation of generated source.</summary>
        protected const string Indent = "    ";

        protected BaseCodeSnippet(BaseScript script)
        {
            Script = script;
        }

        public BaseScript Script { get; }

        /// <summary>The length of the text the last InsertSnipped inserted.</summary>
        public int SnippedLength { get; protected set; }

        /// <summary>The text of this snippet.</summary>
        protected abstract string GetSnippedText();

        /// <summary>Returns code with this snippet inserted at position.</summary>
        public virtual string InsertSnipped(string code, int position)
        {
            string text = GetSnippedText();
            SnippedLength = text.Length;
            return (code ?? string.Empty).Insert(position, text);
        }
    }
}
