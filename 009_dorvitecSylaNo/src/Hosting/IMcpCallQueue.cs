namespace dorvitec.SylaNo.Hosting;

/// <summary>
/// The calls waiting to be served. While a hold is kept, queued and new calls are refused with a
/// reason their agent can act on.
/// </summary>
public interface IMcpCallQueue
{
    IDisposable HoldForUserChoice();
}
