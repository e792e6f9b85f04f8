using System;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// A note kept as rich text.
    /// </summary>
    [Serializable]
    public class RichTextNoteContainer : BaseNoteContainer
    {
        public string RichText { get; set; }

        public override string GetCompleteNote(int maxLength)
        {
            throw new NotImplementedException();
        }
    }
}
