// Stand-in for the vendor's proxy-info library (dorvitecProxy_net6), which can't be had.
// OaxProxy.Current gives the proxy settings in force; this stand-in has none to read, so it
// gives an info that stands for "no proxy configured".
namespace dorvitecProxy_net6
{
    public static class OaxProxy
    {
        public static IOaxProxyInfo Current { get; } = new NoProxyInfo();

        private sealed class NoProxyInfo : IOaxProxyInfo
        {
        }
    }
}
