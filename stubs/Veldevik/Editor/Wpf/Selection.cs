// Stand-in for the selection of a Veldevik TextEditor (commercial Veldevik code editor, not available
// here): works on the editor's TextBox; every selection type selects a stream of text.
using System.Windows.Controls;
using Veldevik.Editor.Common;

namespace Veldevik.Editor.Wpf
{
    public class Selection
    {
        private readonly TextBox box;

        internal Selection(TextBox box)
        {
            this.box = box;
            box.SelectionChanged += (_, e) => SelectionChanged?.Invoke(this, e);
        }

        public event EventHandler? SelectionChanged;

        /// <summary>Replaces the selection by the text; the caret goes behind it.</summary>
        public void InsertString(string text)
        {
            if (box.IsReadOnly)
                return;
            int start = box.SelectionStart;
            box.SelectedText = text;
            box.Select(start + text.Length, 0);
        }

        /// <summary>Selects between two positions (X column, Y line, both zero based).</summary>
        public void SetSelection(SelectionType selectionType, System.Drawing.Point startPoint, System.Drawing.Point endPoint)
        {
            int start = TextEditor.IndexOf(box.Text, startPoint);
            int end = TextEditor.IndexOf(box.Text, endPoint);
            box.Select(Math.Min(start, end), Math.Abs(end - start));
        }

        public void SelectAll()
        {
            box.SelectAll();
        }

        /// <summary>Selects the word (letters, digits, '_') the caret is in or beside.</summary>
        public void SelectWord()
        {
            string text = box.Text;
            int start = box.CaretIndex, end = box.CaretIndex;
            while (start > 0 && IsWordChar(text[start - 1]))
                start--;
            while (end < text.Length && IsWordChar(text[end]))
                end++;
            box.Select(start, end - start);
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';
    }
}
