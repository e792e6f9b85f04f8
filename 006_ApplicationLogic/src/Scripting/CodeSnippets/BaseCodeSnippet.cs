using ApplicationLogic.Scripting.ScriptTemplates;
using System;

namespace ApplicationLogic.Scripting.CodeSnippets
{
    /// <summary>
    /// A piece of generated script source that a template inserts into its code.
    /// </summary>
    public abstract class BaseCodeSnippet
    {
        protected BaseCodeSnippet(BaseScript script)
        {
            Script = script;
        }

        public BaseScript Script { get; }

        /// <summary>The length of the text the last InsertSnipped inserted.</summary>
        public int SnippedLength { get; protected set; }

        /// <summary>Returns code with this snippet inserted at position.</summary>
        public virtual string InsertSnipped(string code, int position)
        {
            throw new NotImplementedException();
        }
    }
}
