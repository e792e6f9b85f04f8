// Stand-in for the declaration location a Veldevik syntax parser finds (commercial Veldevik code editor,
// not available here): only the symbol 008 reads.
namespace Veldevik.Syntax
{
    public class SymbolLocation
    {
        public object? Symbol { get; set; }
    }
}
