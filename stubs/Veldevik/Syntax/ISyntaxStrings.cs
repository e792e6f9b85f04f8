// Stand-in for Veldevik.Syntax.ISyntaxStrings of the commercial Veldevik code editor (not available
// here): the lines of an editor's text, as far as 008 uses them.
namespace Veldevik.Syntax
{
    public interface ISyntaxStrings
    {
        /// <summary>Whether indenting inserts spaces instead of a tab.</summary>
        bool UseSpaces { get; set; }
        int Count { get; }
        string this[int index] { get; }
    }
}
