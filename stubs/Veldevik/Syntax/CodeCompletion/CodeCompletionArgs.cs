// Stand-in for Veldevik.Syntax.CodeCompletion.CodeCompletionArgs of the commercial Veldevik code editor
// (not available here): the request of a code completion and its result (Provider). Code completion does
// nothing in the stand-in, so Provider stays null.
namespace Veldevik.Syntax.CodeCompletion
{
    public class CodeCompletionArgs
    {
        public CodeCompletionType CompletionType { get; private set; }
        public System.Drawing.Point Position { get; private set; }
        public bool ToolTip { get; set; }
        public int Interval { get; set; }
        public bool Notify { get; set; }
        public bool AllowAsync { get; set; }
        public object? Provider { get; set; }

        public void Init(CodeCompletionType completionType, System.Drawing.Point position)
        {
            CompletionType = completionType;
            Position = position;
            Provider = null;
        }
    }
}
