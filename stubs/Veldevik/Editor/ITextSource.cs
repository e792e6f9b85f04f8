// Stand-in for Veldevik.Editor.Common.ITextSource of the commercial Veldevik code editor (not available
// here): the text behind an editor, with its file, state flags and undo, as far as 008 uses it.
using System.Text;
using Veldevik.Common;

namespace Veldevik.Editor.Common
{
    public interface ITextSource
    {
        string Text { get; set; }
        string FileName { get; set; }
        bool Modified { get; set; }
        bool ReadOnly { get; set; }
        bool Overwrite { get; set; }
        bool CanUndo { get; }
        bool CanRedo { get; }

        /// <summary>Raised when Modified, ReadOnly or Overwrite changes.</summary>
        event EventHandler<NotifyEventArgs>? StateChanged;
        event EventHandler? TextChanged;

        /// <summary>Undoes the last change; with <paramref name="all"/> every change.</summary>
        void Undo(bool all);
        void Redo();
        int BeginUpdate();
        int EndUpdate();
        void LoadFile(string fileName, Encoding? encoding = null);
        void SaveFile(string fileName);
    }
}
