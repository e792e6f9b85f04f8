/*
 * Holds the eight service limits as an immutable record with a ready-made Strict preset, a range
 * check and a one-line summary. The constructor and the init setters store values unchecked, so a
 * caller must run Validate before relying on the ranges.
 */
namespace dorvitec.SylaNo.Hosting;

/// <summary>
/// Quality-of-service boundaries of an instance's MCP surface.
/// </summary>
public sealed record McpLimits
{
    /// <summary>
    /// Preset that passes Validate: requests up to 256 KiB (262_144 bytes), responses up to 1 MiB
    /// (1_048_576 bytes), and a ping every 60 seconds with three misses allowed.
    /// </summary>
    public static McpLimits Strict { get; } = new(
        MaxSessions: 4,
        MaxQueuedCalls: 8,
        MaxCallsPerMinute: 60,
        MaxRequestBytes: 262_144,
        MaxResponseBytes: 1_048_576,
        CallTimeout: TimeSpan.FromSeconds( 15 ),
        KeepAlivePingInterval: TimeSpan.FromSeconds( 60 ),
        MaxMissedPings: 3 );

    /// <summary>
    /// Parameter names match the properties, which is why the body qualifies the targets with this.
    /// </summary>
    public McpLimits(
        int MaxSessions,
        int MaxQueuedCalls,
        int MaxCallsPerMinute,
        int MaxRequestBytes,
        int MaxResponseBytes,
        TimeSpan CallTimeout,
        TimeSpan KeepAlivePingInterval,
        int MaxMissedPings )
    {
        this.MaxSessions = MaxSessions;
        this.MaxQueuedCalls = MaxQueuedCalls;
        this.MaxCallsPerMinute = MaxCallsPerMinute;
        this.MaxRequestBytes = MaxRequestBytes;
        this.MaxResponseBytes = MaxResponseBytes;
        this.CallTimeout = CallTimeout;
        this.KeepAlivePingInterval = KeepAlivePingInterval;
        this.MaxMissedPings = MaxMissedPings;
    }

    public int MaxSessions { get; init; }

    /// <summary>
    /// McpCallGate counts a call from admission until its lease is disposed, so the running call is
    /// included: with 8, one call can run while seven wait.
    /// </summary>
    public int MaxQueuedCalls { get; init; }

    /// <summary>
    /// Applied per session over a sliding 60-second window of call times kept by McpCallGate.
    /// </summary>
    public int MaxCallsPerMinute { get; init; }

    public int MaxRequestBytes { get; init; }

    public int MaxResponseBytes { get; init; }

    /// <summary>
    /// Upper bound for one tool invocation.
    /// </summary>
    public TimeSpan CallTimeout { get; init; }

    /// <summary>
    /// Interval of the server to client pings. Zero disables them.
    /// </summary>
    public TimeSpan KeepAlivePingInterval { get; init; }

    /// <summary>
    /// How many consecutive unanswered pings a session survives.
    /// </summary>
    public int MaxMissedPings { get; init; }

    public bool KeepAliveEnabled => KeepAlivePingInterval > TimeSpan.Zero;

    /// <summary>
    /// Out parameters follow the constructor's order, so positional deconstruction lines up with
    /// construction.
    /// </summary>
    public void Deconstruct(
        out int MaxSessions,
        out int MaxQueuedCalls,
        out int MaxCallsPerMinute,
        out int MaxRequestBytes,
        out int MaxResponseBytes,
        out TimeSpan CallTimeout,
        out TimeSpan KeepAlivePingInterval,
        out int MaxMissedPings )
    {
        MaxSessions = this.MaxSessions;
        MaxQueuedCalls = this.MaxQueuedCalls;
        MaxCallsPerMinute = this.MaxCallsPerMinute;
        MaxRequestBytes = this.MaxRequestBytes;
        MaxResponseBytes = this.MaxResponseBytes;
        CallTimeout = this.CallTimeout;
        KeepAlivePingInterval = this.KeepAlivePingInterval;
        MaxMissedPings = this.MaxMissedPings;
    }

    /// <summary>
    /// Checks run in declaration order and the first failure throws with that property's name.
    /// Request and response sizes need at least 1024 bytes. MaxMissedPings is checked only when
    /// keep-alive is on, so a zero interval accepts zero misses.
    /// </summary>
    public void Validate()
    {
        if( MaxSessions < 1 )
        {
            throw new ArgumentOutOfRangeException( nameof( MaxSessions ) );
        }

        if( MaxQueuedCalls < 1 )
        {
            throw new ArgumentOutOfRangeException( nameof( MaxQueuedCalls ) );
        }

        if( MaxCallsPerMinute < 1 )
        {
            throw new ArgumentOutOfRangeException( nameof( MaxCallsPerMinute ) );
        }

        if( MaxRequestBytes < 1024 )
        {
            throw new ArgumentOutOfRangeException( nameof( MaxRequestBytes ) );
        }

        if( MaxResponseBytes < 1024 )
        {
            throw new ArgumentOutOfRangeException( nameof( MaxResponseBytes ) );
        }

        if( CallTimeout <= TimeSpan.Zero )
        {
            throw new ArgumentOutOfRangeException( nameof( CallTimeout ) );
        }

        if( KeepAliveEnabled && MaxMissedPings < 1 )
        {
            throw new ArgumentOutOfRangeException( nameof( MaxMissedPings ) );
        }
    }

    /// <summary>
    /// Strict prints as "sessions=4, queue=8, calls/min=60, request&lt;=262144B,
    /// response&lt;=1048576B, timeout=15s, keep alive=60s x3"; fractional seconds are rounded to
    /// whole seconds.
    /// </summary>
    public override string ToString()
    {
        string keepAlive = KeepAliveEnabled
            ? $"{KeepAlivePingInterval.TotalSeconds:0}s x{MaxMissedPings}"
            : "off";

        return $"sessions={MaxSessions}, queue={MaxQueuedCalls}, calls/min={MaxCallsPerMinute}, " +
               $"request<={MaxRequestBytes}B, response<={MaxResponseBytes}B, " +
               $"timeout={CallTimeout.TotalSeconds:0}s, keep alive={keepAlive}";
    }
}
