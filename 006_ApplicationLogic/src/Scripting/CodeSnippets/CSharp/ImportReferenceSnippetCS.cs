/*
 * Writes the script's import references as the C# using block that heads generated source;
 * BaseScript.GenerateSourceCode inserts it at position 0 and places the class at its
 * SnippedLength.
 */
using ApplicationLogic.Scripting.Compiling;
using ApplicationLogic.Scripting.ScriptTemplates;
using System;
using System.Text;

namespace ApplicationLogic.Scripting.CodeSnippets.CSharp
{
    /// <summary>
    /// One using line per import reference of the script, then an empty line.
    /// </summary>
    public class ImportReferenceSnippetCS : BaseCodeSnippet
    {
        public ImportReferenceSnippetCS(BaseScript script) : base(script)
        {
        }

        protected override string GetSnippedText()
        {
            StringBuilder sb = new StringBuilder();
            // One line per entry, in list order, duplicates included.
            foreach (ImportReference reference in Script.ImportReferences)
            {
                sb.Append("using ").Append(reference.Namespace).Append(';').Append(NewLine);
            }
            // The empty line separates the usings from the class region that follows.
            sb.Append(NewLine);
            return sb.ToString();
        }
    }
}
