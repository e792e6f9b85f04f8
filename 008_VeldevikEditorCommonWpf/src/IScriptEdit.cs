using System;
using System.Windows;
using System.Windows.Controls;

namespace Veldevik.Editor.Common.Wpf
{
    /// <summary>
    /// The editing surface of a script editor: the members <see cref="ScriptCodeEdit"/> forwards to
    /// its text editor.
    /// </summary>
    public interface IScriptEdit
    {
        event EventHandler ModifiedChanged;

        bool AllowOutlining { get; set; }

        bool LineNumbersVisible { get; set; }

        DependencyObject Parent { get; }

        ContextMenu DefaultMenu { get; }

        bool CanCut { get; }

        bool CanCopy { get; }

        bool CanPaste { get; }

        bool CanDelete { get; }

        bool CanUndo { get; }

        bool CanRedo { get; }

        string Text { get; set; }

        bool ApplyTemplate();

        void Cut();

        void Copy();

        void Paste();

        void Delete();

        void Search();

        void Replace();
    }
}
