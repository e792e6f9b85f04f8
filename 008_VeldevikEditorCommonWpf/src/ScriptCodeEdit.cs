using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Editor.Common;
using Veldevik.Editor.Wpf;
using Veldevik.Editor.Wpf.GestureConverter;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor.Common.Wpf
{
    /// <summary>
    /// Contains a code editor used to edit scripts with syntax highlighting.
    /// </summary>
    public class ScriptCodeEdit : TextEditor, IScriptEdit
    {
        /// <summary>
        /// Initializes static members of the <see cref="ScriptCodeEdit" />
        /// class.
        /// </summary>
        static ScriptCodeEdit()
        {
            // Shared by all instances. Entries are read each time a lexer is updated, so a
            // registration affects editors whose file name is set later.
            Parsers = new Dictionary<string, Type>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptCodeEdit"/> class.
        /// </summary>
        public ScriptCodeEdit()
        {
            // Both caret moves and source state changes raise StatusChanged, so a status bar stays
            // current.
            SourceStateChanged += OnSourceStateChanged;
            Selection.SelectionChanged += OnSelectionChanged;
            Outlining.AllowOutlining = true;
            HighlightReferences = true;
            HighlightSymbolReferences = true;
            LineModificatorsVisible = true;
            // The new style is based on the TextEditor style, so the derived type keeps the base
            // look. FindResource throws if that style is not found.
            Style = new Style(
              GetType(),
              FindResource(typeof(TextEditor)) as Style);
            // Indentation inserts spaces, not tabs.
            Lines.UseSpaces = true;
        }

        /// <summary>
        /// Occurs when status of editor has changed.
        /// </summary>
        public event EventHandler? StatusChanged;

        /// <summary>
        /// Occurs when parser has changed.
        /// </summary>
        public event EventHandler? ParserChanged;

        /// <summary>
        /// Gets dictionary of parsers where key is file extension and
        /// value is a parser type.
        /// </summary>
        public static IDictionary<string, Type> Parsers
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a function that allows to create parser from parser type.
        /// </summary>
        /// <remarks>
        /// If null, the function to create instance of parser will be
        /// build-in.
        /// </remarks>
        public static CreateParserFunc? CreateParserFunc
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether the source code has been
        /// modified.
        /// </summary>
        public bool Modified
        {
            get
            {
                return Source.Modified;
            }
        }

        /// <summary>
        /// Gets or sets source.
        /// </summary>
        public override ITextSource Source
        {
            get
            {
                return base.Source;
            }

            set
            {
                var oldValue = base.Source;
                // The lexer is released only when leaving the inner text source for a different
                // source. Re-assigning the same source, or moving away from an outside source,
                // keeps the current lexer.
                if (oldValue == InnerTextSource && oldValue != value)
                    ReleaseLexer();
                base.Source = value;
                // A lexer is built only when none is set, so a lexer kept across the swap survives
                // it. A null source gets no lexer.
                if (Lexer == null && value != null)
                {
                    UpdateLexer();
                }
            }
        }

        /// <summary>
        /// Gets or sets the path of the file opened into current instance of
        /// the script editor. This is obtained from Source.FileName.
        /// If you modify this value, it also modifies the filename of the
        /// underlying ITextSource.
        /// NOTE: for parsers that use file extensions to identify the language
        /// (i.e.: CXXParser) you should update that setting first (for instance
        /// using the concept of "Language" and "Extension" properties of a text
        /// editor component).
        /// </summary>
        public string FileName
        {
            get
            {
                if (Source == null)
                    return string.Empty;
                return Source.FileName;
            }

            set
            {
                // The early return avoids rebuilding the lexer for an unchanged name. With no
                // Source the value is dropped and FileName keeps returning empty.
                if (FileName == value)
                    return;
                if (Source != null)
                {
                    Source.FileName = value;
                    // The extension may have changed, so the parser is chosen again from the new
                    // name.
                    UpdateLexer();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets whether the
        /// current line is highlighted.
        /// </summary>
        public bool HighlightCurrentLine
        {
            get
            {
                return LineSeparator.Options.HasFlag(
                    SeparatorOptions.HighlightCurrentLine);
            }

            set
            {
                if (value)
                    LineSeparator.Options |= SeparatorOptions.HighlightCurrentLine;
                else
                    LineSeparator.Options &= ~SeparatorOptions.HighlightCurrentLine;
            }
        }

        /// <summary>
        /// Gets current line index (zero based).
        /// </summary>
        public int CurrentLine
        {
            get
            {
                return Position.Y;
            }
        }

        /// <summary>
        /// Gets current char position in the current line (zero based).
        /// </summary>
        public int CurrentChar
        {
            get
            {
                return Position.X;
            }
        }

        /// <summary>
        /// Gets status text for statusbar. Returned array
        /// + contains information about: 1.Current line and character.
        /// 2. Read only flag (if document is read only).
        /// 3. Insert/Overwrite mode flag (if current mode is overwrite).
        /// </summary>
        public string[] StatusText
        {
            get
            {
                return new string[]
                {
                string.Format(
                    StringConsts.StatusText,
                    Position.Y + 1,
                    Position.X + 1),
                Source.ReadOnly ?
                    StringConsts.StatusReadOnly :
                    Source.Modified ?
                        StringConsts.StatusModified :
                        string.Empty,
                Source.Overwrite ?
                    StringConsts.StatusOverwrite :
                    string.Empty,
                };
            }
        }

        /// <summary>
        /// Gets a status text for statusbar.
        /// </summary>
        public ScriptCodeEditStatus Status
        {
            get
            {
                // This builds the same three texts as StatusText, so the two must change together.
                return new ScriptCodeEditStatus(
                string.Format(
                    StringConsts.StatusText,
                    Position.Y + 1,
                    Position.X + 1),
                Source.ReadOnly ?
                    StringConsts.StatusReadOnly :
                    Source.Modified ?
                        StringConsts.StatusModified :
                        string.Empty,
                Source.Overwrite ?
                    StringConsts.StatusOverwrite :
                    string.Empty
              );
            }
        }

        /// <summary>
        /// Adds the normal key action.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="action">The action.</param>
        public void AddNormalKeyAction(Keys? key, Action action)
        {
            // Both null and the zero key value (Keys.None) bind nothing. A name GetKeyIdentifier
            // cannot parse comes back as None, so it is ignored here.
            if (key is null or 0)
                return;
            KeyList.AddNormal(key!.Value, () =>
            {
                action.Invoke(); // Execute your event.
            });
        }

        /// <summary>
        /// Gets key GestureKey from string name.
        /// </summary>
        /// <param name="keyName">The name of the key.</param>
        /// <returns>
        /// Returns GestureKey value.
        /// </returns>
        public Keys? GetKeyIdentifier(string keyName)
        {
            try
            {
                return KeyGestureConverter.FromString(keyName);
            }
            catch (Exception e)
            {
                Utilities.Nop(e);
                // A bad key name yields Keys.None instead of an exception.
                return Keys.None;
            }
        }

        /// <summary>
        /// Loads the content of the specified file into current instance,
        /// doesn't reset the content if already the same.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="encoding">The encoding.</param>
        /// <returns>
        /// true if success; otherwise, false.
        /// </returns>
        public bool LoadFromFileIfChanged(string fileName, Encoding? encoding = null)
        {
            try
            {
                // The comparison is byte by byte in this encoding. Encoding.GetBytes never writes
                // a preamble, so a file saved with a byte order mark never matches and is
                // reloaded.
                encoding ??= Encoding.UTF8;
                var thisAsBytes = TextAsBytes(encoding);
                // A missing file returns false and leaves the content untouched.
                if (!File.Exists(fileName))
                {
                    return false;
                }
                else
                {
                    // Identical bytes return true without reloading the content.
                    if (!(File.ReadAllBytes(fileName) ?? Array.Empty<byte>())
                        .SequenceEqual(thisAsBytes))
                    {
                        return LoadFile(fileName, encoding);
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // Any read or load failure is reported as false, never thrown.
                return false;
            }
        }

        /// <summary>
        /// Saves all the content to specified file, doesn't do anything
        /// if a file is already the same.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="encoding">The encoding.</param>
        /// <returns>
        /// true if success; otherwise, false.
        /// </returns>
        public bool SaveToFileIfChanged(string fileName, Encoding? encoding = null)
        {
            try
            {
                encoding ??= Encoding.UTF8;
                var thisAsBytes = TextAsBytes(encoding);
                bool saveIt = false;
                if (!File.Exists(fileName))
                {
                    saveIt = true;
                }
                else
                {
                    // Comparing sizes first skips reading the file when the lengths differ. For
                    // example, a 1200-byte file against 1201 bytes of text is saved without a
                    // read.
                    if (PathUtilities.TryGetFileSize(fileName, out var fileSize))
                    {
                        if (fileSize != thisAsBytes.Length)
                        {
                            saveIt = true;
                        }
                        else
                        {
                            if (!(File.ReadAllBytes(fileName) ?? Array.Empty<byte>())
                                .SequenceEqual(thisAsBytes))
                            {
                                saveIt = true;
                            }
                        }
                    }
                    else
                    {
                        // If the size cannot be read, the content is saved anyway.
                        saveIt = true;
                    }
                }

                // Identical content counts as success with nothing written.
                if (!saveIt)
                    return true;
                File.Delete(fileName);
                File.WriteAllBytes(fileName, thisAsBytes);
                return true;
            }
            catch (Exception)
            {
                // Any I/O failure, including access denied, yields false.
                return false;
            }
        }

        /// <summary>
        /// Gets the text as byte array.
        /// </summary>
        /// <param name="encoding">The encoding.</param>
        /// <returns>A byte array.</returns>
        public byte[] TextAsBytes(Encoding? encoding = null)
        {
            var text = Text;
            encoding ??= Encoding.UTF8;
            return encoding.GetBytes(text);
        }

        /// <summary>
        /// Inserts a text with replacing of the selection.
        /// </summary>
        /// <param name="text">The text.</param>
        public void SelectionInsertString(string text)
        {
            Selection.InsertString(text);
        }

        /// <summary>
        /// Set current selection from selection start point to the
        /// selection end point.
        /// </summary>
        public void SetSelection(
            SelectionType selectionType,
            System.Drawing.Point startPoint,
            System.Drawing.Point endPoint)
        {
            Selection.SetSelection(selectionType, startPoint, endPoint);
        }

        /// <summary>
        /// Selects the entire text in the editor.
        /// </summary>
        public void SelectAll()
        {
            Selection.SelectAll();
        }

        /// <summary>
        /// Selects the word that cursor is over it.
        /// </summary>
        public void SelectWord()
        {
            Selection.SelectWord();
        }

        /// <summary>
        /// Undoes the last command.
        /// </summary>
        public void Undo()
        {
            Source.Undo(false);
        }

        /// <summary>
        /// Redoes the last executed command.
        /// </summary>
        public void Redo()
        {
            Source.Redo();
        }

        /// <summary>
        /// (For internal use only) Begins the update.
        /// </summary>
        public int BeginUpdate()
        {
            return Source.BeginUpdate();
        }

        /// <summary>
        /// Ends the update.
        /// Call this after <see cref="BeginUpdate"/>
        /// when changing many parameters.
        /// </summary>
        public int EndUpdate()
        {
            return Source.EndUpdate();
        }

        /// <summary>
        /// Saves all contents into fileName.
        /// </summary>
        public void SaveFile(string fileName)
        {
            Source.SaveFile(fileName);
        }

        /// <summary>
        /// Loads all contents from fileName.
        /// </summary>
        public void LoadFile(string fileName)
        {
            // FileName is set first so the lexer matches the new extension before the text
            // arrives.
            FileName = fileName;
            Source.LoadFile(fileName);
            // The parser is prepared after the lines are loaded, so it works on the new content.
            if (Lexer is ISyntaxParser syntaxParser)
            {
                syntaxParser.Prepare(fileName, Lines, PrepareReason.Prepare);
            }
        }

        /// <summary>
        /// Displays a dialog box where the user can set line index
        /// to move it to.
        /// </summary>
        public void GotoLine()
        {
            // The dialog starts at the current zero-based line, bounded by Lines.Count. The caret
            // moves only if the dialog returns true.
            var newLineIndex = Position.Y;
            if (GotoLineDialog.Execute(this, Lines.Count, ref newLineIndex))
            {
                MoveToLine(newLineIndex);
            }
        }

        /// <summary>
        /// Sends the current document to the printer.
        /// </summary>
        public void Print()
        {
            Printing.Print();
        }

        /// <summary>
        /// Displays a print preview dialog box.
        /// </summary>
        public void PrintPreview()
        {
            Printing.ExecutePrintPreviewDialog(Parent);
        }

        /// <summary>
        /// Gets the symbol at the cursor.
        /// </summary>
        /// <returns>The symbol.</returns>
        public string GetSymbolAtCursor()
        {
            // A tooltip-style completion runs with no delay, no notification and no async path.
            // The provider can then be read as soon as ExecuteCodeCompletion returns.
            var args = new CodeCompletionArgs();
            args.Init(CodeCompletionType.ToolTip, Position);
            args.ToolTip = true;
            args.Interval = 0;
            args.Notify = false;
            args.AllowAsync = false;
            ExecuteCodeCompletion(args);
            // With no quick-info provider at the caret, the result is an empty string, never null.
            if (args.Provider is not IQuickInfo quick)
            {
                return string.Empty;
            }

            return quick.Symbol;
        }

        /// <summary>
        /// Gets the symbol at the specified position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>The symbol (of type <see cref="Symbol"/>)
        /// or null if declaration is not found or parser doesn't support
        /// <see cref="IDeclarationFinder"/>.</returns>
        public object? GetSymbolAt(System.Drawing.Point position)
        {
            var syntaxParser = Lexer as ISyntaxParser;
            // This is null when Lexer is not an ISyntaxParser or no declaration is found.
            var location = syntaxParser?.FindDeclaration(position, true);
            if (location == null)
                return null;
            return location.Symbol;
        }

        /// <summary>
        /// Gets a string from lines with specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public string GetLine(int index)
        {
            // The index is zero based, like CurrentLine.
            return Lines[index];
        }

        /// <summary>
        /// Called when <see cref="Selection"/> has changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event parameters.</param>
        protected void OnSelectionChanged(object? sender, EventArgs e)
        {
            if (StatusChanged is not null)
                StatusChanged(this, e);
        }

        /// <summary>
        /// Called when <see cref="Source"/> state has changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event parameters.</param>
        protected void OnSourceStateChanged(object? sender, NotifyEventArgs e)
        {
            if (StatusChanged is not null)
                StatusChanged(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ParserChanged"/> event.
        /// </summary>
        protected virtual void OnParserChanged()
        {
            if (ParserChanged is not null)
                ParserChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Releases the <see cref="Lexer"/>.
        /// </summary>
        protected virtual void ReleaseLexer()
        {
            // Lexer is cleared before Dispose runs, so the editor never holds the lexer once it is
            // disposed.
            var disposable = Lexer as IDisposable;
            Lexer = null;
            disposable?.Dispose();
        }

        /// <summary>
        /// Updates the <see cref="Lexer"/>.
        /// </summary>
        protected virtual void UpdateLexer()
        {
            ReleaseLexer();
            // The extension is lower-cased, so ".XML" and ".xml" pick the same parser. Keys in
            // Parsers therefore only match when lower-case with the leading dot, e.g. ".cs".
            var ext = System.IO.Path.GetExtension(FileName).ToLower();
            // ".xml" and ".resx" always get XmlParser, even if Parsers has an entry for them.
            if (ext == ".xml" || ext == ".resx")
            {
                Lexer = new XmlParser();
            }
            else
            {
                // An unregistered extension leaves Lexer null, because ReleaseLexer has already
                // cleared it.
                if (Parsers.TryGetValue(ext, out Type? type))
                {
                    if (CreateParserFunc != null)
                    {
                        Lexer = CreateParserFunc(type);
                    }
                    else
                    {
                        // This needs a public parameterless constructor. A type that is not an
                        // ILexer yields null through "as", not an exception.
                        Lexer = Activator.CreateInstance(type) as ILexer;
                    }
                }
            }

            // The parser learns the file name only after it is created, so each new parser sees
            // the current name.
            var syntaxParser = Lexer as ISyntaxParser;
            if (syntaxParser is not null)
                syntaxParser.FileName = FileName;
        }

        /// <summary>
        /// The explicit interface members below only forward to the inherited editor members.
        /// </summary>
        event EventHandler IScriptEdit.ModifiedChanged
        {
            add
            {
                ModifiedChanged += value;
            }

            remove
            {
                ModifiedChanged -= value;
            }
        }

        bool IScriptEdit.AllowOutlining
        {
            get
            {
                return AllowOutlining;
            }

            set
            {
                AllowOutlining = value;
            }
        }

        bool IScriptEdit.LineNumbersVisible
        {
            get => LineNumbersVisible;
            set => LineNumbersVisible = value;
        }

        DependencyObject IScriptEdit.Parent => Parent;

        ContextMenu IScriptEdit.DefaultMenu => DefaultMenu;

        bool IScriptEdit.CanCut => CanCut;

        bool IScriptEdit.CanCopy => CanCopy;

        bool IScriptEdit.CanPaste => CanPaste;

        bool IScriptEdit.CanDelete => CanDelete;

        bool IScriptEdit.CanUndo => CanUndo;

        bool IScriptEdit.CanRedo => CanRedo;

        string IScriptEdit.Text
        {
            get => Text;
            set => Text = value;
        }

        bool IScriptEdit.ApplyTemplate()
        {
            return ApplyTemplate();
        }

        void IScriptEdit.Cut()
        {
            Cut();
        }

        void IScriptEdit.Copy()
        {
            Copy();
        }

        void IScriptEdit.Paste()
        {
            Paste();
        }

        void IScriptEdit.Delete()
        {
            Delete();
        }

        void IScriptEdit.Search()
        {
            Search();
        }

        void IScriptEdit.Replace()
        {
            Replace();
        }
    }
}
