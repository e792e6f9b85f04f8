// Stand-in for Veldevik.Syntax.CodeCompletion.CodeCompletionType of the commercial Veldevik code editor
// (not available here). Code completion does nothing in the stand-in.
namespace Veldevik.Syntax.CodeCompletion
{
    public enum CodeCompletionType
    {
        None,
        ToolTip,
    }
}
