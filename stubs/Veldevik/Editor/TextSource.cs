// Stand-in for Veldevik.Editor.Common.TextSource of the commercial Veldevik code editor (not available
// here): a plain string with a snapshot undo list; no syntax state.
using System.Text;
using Veldevik.Common;

namespace Veldevik.Editor.Common
{
    public class TextSource : ITextSource
    {
        private readonly List<string> undo = new();
        private readonly List<string> redo = new();
        private string text = string.Empty;
        private bool modified, readOnly, overwrite;
        private int updateCount;

        public event EventHandler<NotifyEventArgs>? StateChanged;
        public event EventHandler? TextChanged;

        public string Text
        {
            get => text;
            set
            {
                value ??= string.Empty;
                if (value == text)
                    return;
                undo.Add(text);
                redo.Clear();
                SetText(value);
                Modified = true;
            }
        }

        public string FileName { get; set; } = string.Empty;

        public bool Modified { get => modified; set => SetFlag(ref modified, value); }
        public bool ReadOnly { get => readOnly; set => SetFlag(ref readOnly, value); }
        public bool Overwrite { get => overwrite; set => SetFlag(ref overwrite, value); }
        public bool CanUndo => undo.Count > 0;
        public bool CanRedo => redo.Count > 0;

        /// <summary>Does nothing while read-only.</summary>
        public void Undo(bool all)
        {
            if (ReadOnly || !CanUndo)
                return;
            while (CanUndo)
            {
                redo.Add(text);
                SetText(undo[^1]);
                undo.RemoveAt(undo.Count - 1);
                if (!all)
                    break;
            }
            Modified = true;
        }

        /// <summary>Does nothing while read-only.</summary>
        public void Redo()
        {
            if (ReadOnly || !CanRedo)
                return;
            undo.Add(text);
            SetText(redo[^1]);
            redo.RemoveAt(redo.Count - 1);
            Modified = true;
        }

        public int BeginUpdate() => ++updateCount;

        public int EndUpdate() => updateCount > 0 ? --updateCount : 0;

        /// <summary>Replaces the text by the file's; clears undo and Modified.</summary>
        public void LoadFile(string fileName, Encoding? encoding = null)
        {
            string content = encoding == null ? File.ReadAllText(fileName) : File.ReadAllText(fileName, encoding);
            undo.Clear();
            redo.Clear();
            FileName = fileName;
            SetText(content);
            Modified = false;
        }

        public void SaveFile(string fileName)
        {
            File.WriteAllText(fileName, text);
            Modified = false;
        }

        private void SetText(string value)
        {
            text = value;
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SetFlag(ref bool flag, bool value)
        {
            if (flag == value)
                return;
            flag = value;
            StateChanged?.Invoke(this, new NotifyEventArgs());
        }
    }
}
