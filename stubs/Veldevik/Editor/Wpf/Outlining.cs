// Stand-in for the outlining of a Veldevik TextEditor (commercial Veldevik code editor, not available
// here). Outlining does nothing in the stand-in; the flag is only kept.
namespace Veldevik.Editor.Wpf
{
    public class Outlining
    {
        public bool AllowOutlining { get; set; }
    }
}
