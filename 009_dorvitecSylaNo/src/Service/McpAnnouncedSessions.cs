using System.Security.Cryptography;
using System.Text;

namespace dorvitec.SylaNo.Service;

/// <summary>
/// The sessions the service announced over the registration, each claimable once by an attach
/// frame that quotes this instance's token.
/// </summary>
internal sealed class McpAnnouncedSessions : IMcpServiceAttachSource
{
    private readonly byte[] _token;
    private readonly Dictionary<string, McpServiceOrigin> _sessions = new(StringComparer.Ordinal);

    public McpAnnouncedSessions(string token)
    {
        _token = Encoding.UTF8.GetBytes(token);
    }

    public void Announce(string sessionId, McpServiceOrigin? origin)
    {
        lock (_sessions)
        {
            // A session without an origin is still announced; an empty origin marks it.
            _sessions[sessionId] = origin ?? new McpServiceOrigin();
        }
    }

    public McpServiceOrigin? TryClaim(string sessionId, string token)
    {
        if (string.IsNullOrEmpty(sessionId) || token is null
            || !CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(token), _token))
        {
            return null;
        }

        lock (_sessions)
        {
            return _sessions.Remove(sessionId, out McpServiceOrigin? origin) ? origin : null;
        }
    }

    public void Clear()
    {
        lock (_sessions)
        {
            _sessions.Clear();
        }
    }
}
