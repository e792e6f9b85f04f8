using ApplicationLogic.Helper;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// A note attached to a node: who wrote it, when, its category and its text.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(RichTextNoteContainer))]
    public abstract class BaseNoteContainer
    {
        public string User { get; set; }

        public DateTime LastModified { get; set; }

        public NoteCategory Category { get; set; }

        /// <summary>The note as plain text, cut to maxLength characters (-1: all of it).</summary>
        public abstract string GetCompleteNote(int maxLength);
    }
}
