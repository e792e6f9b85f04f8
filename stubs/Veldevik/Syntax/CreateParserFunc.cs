// Stand-in for Veldevik.Syntax.CreateParserFunc of the commercial Veldevik code editor (not available
// here): makes a parser from a parser type.
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax
{
    public delegate ILexer? CreateParserFunc(Type parserType);
}
