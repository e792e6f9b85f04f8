// Stand-in for the vendor's proxy-info library (dorvitecProxy_net6), which can't be had: the
// interface of the proxy settings the scripts' data providers hand out. No member of it is
// called by this product's code, so it declares none.
namespace dorvitecProxy_net6
{
    public interface IOaxProxyInfo
    {
    }
}
