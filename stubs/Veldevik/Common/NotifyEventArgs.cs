// Stand-in for Veldevik.Common.NotifyEventArgs of the commercial Veldevik code editor (not available here):
// the arguments of a text source's state change (modified, read-only, overwrite).
namespace Veldevik.Common
{
    public class NotifyEventArgs : EventArgs
    {
    }
}
