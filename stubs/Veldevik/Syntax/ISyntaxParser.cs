// Stand-in for Veldevik.Syntax.ISyntaxParser of the commercial Veldevik code editor (not available here):
// a lexer that also parses, as far as 008 uses it.
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax
{
    public interface ISyntaxParser : ILexer
    {
        string FileName { get; set; }

        void Prepare(string fileName, ISyntaxStrings lines, PrepareReason reason);

        /// <summary>The declaration of the symbol at a position (X column, Y line), or null.</summary>
        SymbolLocation? FindDeclaration(System.Drawing.Point position, bool all);
    }
}
