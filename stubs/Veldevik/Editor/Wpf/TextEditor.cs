// Stand-in for Veldevik.Editor.Wpf.TextEditor of the commercial Veldevik code editor (not available here):
// a WPF control over a TextBox with the members the script editor control (008) uses. Text, clipboard,
// undo/redo, selection, caret line and column, key bindings and loading/saving through ITextSource work;
// highlighting, outlining, code completion, printing, search and replace do nothing.
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Veldevik.Common;
using Veldevik.Editor.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor.Wpf
{
    public class TextEditor : ContentControl
    {
        private readonly TextBox box = new TextBox
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            IsUndoEnabled = false,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        private ITextSource source;
        private bool syncing;
        private bool modified;
        private ContextMenu? defaultMenu;

        public TextEditor()
        {
            // The editor's style, found by FindResource(typeof(TextEditor)).
            var style = new Style(typeof(TextEditor));
            style.Setters.Add(new Setter(FontFamilyProperty, new FontFamily("Consolas, Courier New")));
            Resources[typeof(TextEditor)] = style;

            InnerTextSource = new TextSource();
            source = InnerTextSource;
            Hook(source);
            Selection = new Selection(box);
            Lines = new TextLines(this);
            box.TextChanged += (_, _) =>
            {
                if (syncing)
                    return;
                syncing = true;
                try { source.Text = box.Text; }
                finally { syncing = false; }
            };
            box.PreviewKeyDown += OnBoxKeyDown;
            box.ContextMenu = DefaultMenu;
            Content = box;
        }

        /// <summary>Raised when the source's Modified, ReadOnly or Overwrite changes.</summary>
        public event EventHandler<NotifyEventArgs>? SourceStateChanged;

        public event EventHandler? ModifiedChanged;

        /// <summary>The text source; null falls back to the editor's own source.</summary>
        public virtual ITextSource Source
        {
            get => source;
            set
            {
                value ??= InnerTextSource;
                if (value == source)
                    return;
                Unhook(source);
                source = value;
                Hook(source);
                ShowSource();
                OnSourceState(source, new NotifyEventArgs());
            }
        }

        /// <summary>The source the editor owns.</summary>
        protected ITextSource InnerTextSource { get; }

        public string Text
        {
            get => source.Text;
            set => source.Text = value;
        }

        public ILexer? Lexer { get; set; }

        public Selection Selection { get; }

        public ISyntaxStrings Lines { get; }

        public Outlining Outlining { get; } = new Outlining();

        public LineSeparator LineSeparator { get; } = new LineSeparator();

        public KeyList KeyList { get; } = new KeyList();

        public Printing Printing { get; } = new Printing();

        public bool AllowOutlining
        {
            get => Outlining.AllowOutlining;
            set => Outlining.AllowOutlining = value;
        }

        public bool HighlightReferences { get; set; }

        public bool HighlightSymbolReferences { get; set; }

        public bool LineModificatorsVisible { get; set; }

        public bool LineNumbersVisible { get; set; }

        /// <summary>The caret: X column, Y line, both zero based.</summary>
        public System.Drawing.Point Position
        {
            get
            {
                string text = box.Text;
                int caret = Math.Min(box.CaretIndex, text.Length);
                int lineStart = caret == 0 ? 0 : text.LastIndexOf('\n', caret - 1) + 1;
                int line = 0;
                for (int i = 0; i < lineStart; i++)
                {
                    if (text[i] == '\n')
                        line++;
                }
                return new System.Drawing.Point(caret - lineStart, line);
            }
        }

        public bool CanCut => !source.ReadOnly && box.SelectionLength > 0;

        public bool CanCopy => box.SelectionLength > 0;

        public bool CanPaste
        {
            get
            {
                try { return !source.ReadOnly && Clipboard.ContainsText(); }
                catch (Exception) { return false; }
            }
        }

        public bool CanDelete => !source.ReadOnly && (box.SelectionLength > 0 || box.CaretIndex < box.Text.Length);

        public bool CanUndo => !source.ReadOnly && source.CanUndo;

        public bool CanRedo => !source.ReadOnly && source.CanRedo;

        public ContextMenu DefaultMenu => defaultMenu ??= CreateDefaultMenu();

        /// <summary>Loads the file into the source; true on success.</summary>
        public bool LoadFile(string fileName, Encoding encoding)
        {
            source.LoadFile(fileName, encoding);
            return true;
        }

        /// <summary>Moves the caret to the start of a line (zero based, clamped).</summary>
        public void MoveToLine(int index)
        {
            index = Math.Clamp(index, 0, Lines.Count - 1);
            box.CaretIndex = IndexOf(box.Text, new System.Drawing.Point(0, index));
        }

        /// <summary>Code completion does nothing in the stand-in: args.Provider stays null.</summary>
        public void ExecuteCodeCompletion(CodeCompletionArgs args)
        {
        }

        public void Cut()
        {
            if (CanCut)
                box.Cut();
        }

        public void Copy()
        {
            if (CanCopy)
                box.Copy();
        }

        public void Paste()
        {
            if (!source.ReadOnly)
                box.Paste();
        }

        /// <summary>Deletes the selection, or the character after the caret.</summary>
        public void Delete()
        {
            if (!CanDelete)
                return;
            if (box.SelectionLength == 0)
                box.Select(box.CaretIndex, 1);
            box.SelectedText = string.Empty;
        }

        /// <summary>Search does nothing in the stand-in.</summary>
        public void Search()
        {
        }

        /// <summary>Replace does nothing in the stand-in.</summary>
        public void Replace()
        {
        }

        /// <summary>Index in the text of a position (X column, Y line), clamped to the text.</summary>
        internal static int IndexOf(string text, System.Drawing.Point position)
        {
            int index = 0;
            for (int line = 0; line < position.Y; line++)
            {
                int next = text.IndexOf('\n', index);
                if (next < 0)
                    return text.Length;
                index = next + 1;
            }
            int end = text.IndexOf('\n', index);
            int length = (end < 0 ? text.Length : end) - index;
            return index + Math.Clamp(position.X, 0, length);
        }

        private void Hook(ITextSource textSource)
        {
            textSource.TextChanged += OnSourceText;
            textSource.StateChanged += OnSourceState;
        }

        private void Unhook(ITextSource textSource)
        {
            textSource.TextChanged -= OnSourceText;
            textSource.StateChanged -= OnSourceState;
        }

        private void OnSourceText(object? sender, EventArgs e)
        {
            if (!syncing)
                ShowSource();
        }

        private void OnSourceState(object? sender, NotifyEventArgs e)
        {
            box.IsReadOnly = source.ReadOnly;
            if (modified != source.Modified)
            {
                modified = source.Modified;
                ModifiedChanged?.Invoke(this, EventArgs.Empty);
            }
            SourceStateChanged?.Invoke(this, e);
        }

        private void ShowSource()
        {
            int caret = box.CaretIndex;
            syncing = true;
            try { box.Text = source.Text; }
            finally { syncing = false; }
            box.CaretIndex = Math.Min(caret, box.Text.Length);
            box.IsReadOnly = source.ReadOnly;
        }

        private void OnBoxKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (KeyList.Execute(GestureConverter.KeyGestureConverter.FromKey(key, Keyboard.Modifiers)))
            {
                e.Handled = true;
            }
            else if (key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None && Lines.UseSpaces)
            {
                Selection.InsertString("    ");
                e.Handled = true;
            }
        }

        private ContextMenu CreateDefaultMenu()
        {
            var menu = new ContextMenu();
            void Add(string header, Action action, Func<bool> canExecute)
            {
                var item = new MenuItem { Header = header };
                item.Click += (_, _) => action();
                menu.Opened += (_, _) => item.IsEnabled = canExecute();
                menu.Items.Add(item);
            }
            Add("Undo", () => source.Undo(false), () => CanUndo);
            Add("Redo", () => source.Redo(), () => CanRedo);
            menu.Items.Add(new Separator());
            Add("Cut", Cut, () => CanCut);
            Add("Copy", Copy, () => CanCopy);
            Add("Paste", Paste, () => CanPaste);
            Add("Delete", Delete, () => CanDelete);
            menu.Items.Add(new Separator());
            Add("Select All", Selection.SelectAll, () => true);
            return menu;
        }

        /// <summary>The lines of the current source's text.</summary>
        private sealed class TextLines : ISyntaxStrings
        {
            private readonly TextEditor editor;

            public TextLines(TextEditor editor)
            {
                this.editor = editor;
            }

            public bool UseSpaces { get; set; }

            public int Count => editor.source.Text.Split('\n').Length;

            public string this[int index] => editor.source.Text.Split('\n')[index].TrimEnd('\r');
        }
    }
}
