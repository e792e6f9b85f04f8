// Stand-in for the line separator of a Veldevik TextEditor (commercial Veldevik code editor, not
// available here). It draws nothing in the stand-in; the options are only kept.
using Veldevik.Editor.Common;

namespace Veldevik.Editor.Wpf
{
    public class LineSeparator
    {
        public SeparatorOptions Options { get; set; }
    }
}
