// Stand-in for Veldevik.Syntax.PrepareReason of the commercial Veldevik code editor (not available here).
namespace Veldevik.Syntax
{
    public enum PrepareReason
    {
        Prepare,
    }
}
