namespace dorvitec.SylaNo.Service;

/// <summary>
/// Knows the sessions the service has announced for this instance.
/// </summary>
public interface IMcpServiceAttachSource
{
    /// <summary>
    /// Claims an announced session. Returns its origin, or null when the session was not
    /// announced, was already claimed, or the token does not match. A session is claimed once.
    /// </summary>
    McpServiceOrigin? TryClaim(string sessionId, string token);
}
