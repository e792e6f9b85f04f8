// Stand-in for Veldevik.Syntax.Lexer.ILexer of the commercial Veldevik code editor (not available here):
// the highlighter an editor holds. Highlighting does nothing in the stand-in.
namespace Veldevik.Syntax.Lexer
{
    public interface ILexer
    {
    }
}
