// Stand-in for Veldevik's XML parser (commercial Veldevik code editor, not available here). It parses and
// highlights nothing and finds no declarations.
namespace Veldevik.Syntax
{
    public class XmlParser : ISyntaxParser
    {
        public string FileName { get; set; } = string.Empty;

        public void Prepare(string fileName, ISyntaxStrings lines, PrepareReason reason)
        {
        }

        public SymbolLocation? FindDeclaration(System.Drawing.Point position, bool all)
        {
            return null;
        }
    }
}
