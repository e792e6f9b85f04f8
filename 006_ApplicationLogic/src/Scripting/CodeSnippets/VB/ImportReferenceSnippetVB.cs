/*
 * Builds the VB Imports header of a script: one Imports line per namespace in the script's
 * ImportReferences, then an empty line.
 */
using ApplicationLogic.Scripting.Compiling;
using ApplicationLogic.Scripting.ScriptTemplates;
using System;
using System.Text;

namespace ApplicationLogic.Scripting.CodeSnippets.VB
{
    /// <summary>
    /// One Imports line per import reference of the script, then an empty line.
    /// </summary>
    public class ImportReferenceSnippetVB : BaseCodeSnippet
    {
        public ImportReferenceSnippetVB(BaseScript script) : base(script)
        {
        }

        protected override string GetSnippedText()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ImportReference reference in Script.ImportReferences)
            {
                sb.Append("Imports ").Append(reference.Namespace).Append(NewLine);
            }
            // This empty line separates the imports from the class that BaseScript inserts at
            // SnippedLength; with no import references, it is the whole text.
            sb.Append(NewLine);
            return sb.ToString();
        }
    }
}
