// Stand-in for Veldevik.Editor.Common.SelectionType of the commercial Veldevik code editor (not available
// here). The stand-in selects a stream of text for every type.
namespace Veldevik.Editor.Common
{
    public enum SelectionType
    {
        None,
        Stream,
        Block,
    }
}
