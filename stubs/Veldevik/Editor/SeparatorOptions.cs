// Stand-in for Veldevik.Editor.Common.SeparatorOptions of the commercial Veldevik code editor (not
// available here). The stand-in keeps the flags but draws nothing.
namespace Veldevik.Editor.Common
{
    [Flags]
    public enum SeparatorOptions
    {
        None = 0,
        HighlightCurrentLine = 1,
    }
}
