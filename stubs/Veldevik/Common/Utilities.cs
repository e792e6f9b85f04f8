// Stand-in for Veldevik.Common.Utilities of the commercial Veldevik code editor (not available here):
// only the member the script editor control (008) uses.
namespace Veldevik.Common
{
    public static class Utilities
    {
        /// <summary>Does nothing; marks a value (e.g. a caught exception) as deliberately unused.</summary>
        public static void Nop(object? value)
        {
        }
    }
}
