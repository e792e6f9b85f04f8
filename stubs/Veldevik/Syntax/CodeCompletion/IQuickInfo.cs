// Stand-in for Veldevik.Syntax.CodeCompletion.IQuickInfo of the commercial Veldevik code editor (not
// available here): the quick-info provider a completion may yield. The stand-in never yields one.
namespace Veldevik.Syntax.CodeCompletion
{
    public interface IQuickInfo
    {
        string Symbol { get; }
    }
}
