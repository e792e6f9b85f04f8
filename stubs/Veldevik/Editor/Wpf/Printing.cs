// Stand-in for the printing of a Veldevik TextEditor (commercial Veldevik code editor, not available
// here). Printing and print preview do nothing in the stand-in.
using System.Windows;

namespace Veldevik.Editor.Wpf
{
    public class Printing
    {
        public void Print()
        {
        }

        public void ExecutePrintPreviewDialog(DependencyObject? owner)
        {
        }
    }
}
