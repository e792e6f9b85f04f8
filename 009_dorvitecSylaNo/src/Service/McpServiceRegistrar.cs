using System.IO.Pipes;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text.Json;
using dorvitec.SylaNo.Logging;

namespace dorvitec.SylaNo.Service;

/// <summary>
/// The instance's side of the optional <c>dorvitec-mcp-service</c> arrangement.
/// It registers this instance as a named server over the service pipe,
/// receives session announcements for its channel and answers instance
/// selection requests of the service.
/// </summary>
/// <remarks>
/// The direct path stays available: clients that reach the instance without
/// the service are not affected.
///
/// Without the service nothing changes at all – the registrar cannot connect
/// and retries quietly in the background.
/// </remarks>
public sealed class McpServiceRegistrar : IMcpServiceAttachSource, IAsyncDisposable {
    /// <summary>Pause between reconnect attempts.</summary>
    static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds( 15 );

    /// <summary>Upper bound for connecting to the service pipe.</summary>
    static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds( 3 );

    /// <summary>
    /// How long this instance waits for the service to answer an activation.
    /// </summary>
    static readonly TimeSpan SelectionAnswerTimeout = TimeSpan.FromSeconds( 5 );

    readonly McpServiceRegistrarOptions _options;
    readonly IMcpLog _log;
    readonly McpAnnouncedSessions _announced;
    readonly string _token;
    readonly string _proposedInstanceId;
    /// <summary>
    /// One permit: only one frame is written to the pipe at a time.
    /// </summary>
    readonly SemaphoreSlim _writeLock = new( 1, 1 );
    readonly object _sync = new();

    /// <summary>Waits for the answers of in-flight selection requests by id.</summary>
    readonly Dictionary<string, TaskCompletionSource<McpServiceAckFrame>> _pendingSelections = new( StringComparer.Ordinal );

    CancellationTokenSource? _cts;
    Task? _loop;
    Stream? _connection;
    string? _title;
    bool _coupled;
    /// <summary>
    /// Volatile because InstanceId and DisplayInstanceId read it without taking _sync.
    /// </summary>
    volatile string? _instanceId;
    bool _disposed;

    public McpServiceRegistrar( McpServiceRegistrarOptions options, IMcpLog log ) {
        ArgumentNullException.ThrowIfNull( options );
        options.Validate();
        _options = options;
        _log    = log ?? NullMcpLog.Instance;
        _title  = options.Title;
        // The 16 random bytes become 32 lowercase hex characters. Every session announcement must
        // quote this token before it is recorded, and the announced sessions are checked against
        // the same value.
        _token  = Convert.ToHexString( RandomNumberGenerator.GetBytes( 16 ) ).ToLowerInvariant();
        // Four random bytes give 8 lowercase hex characters, so the proposed id always passes
        // IsShowableId (at most 16 ASCII letters or digits).
        _proposedInstanceId = Convert.ToHexString( RandomNumberGenerator.GetBytes( 4 ) ).ToLowerInvariant();
        _announced = new McpAnnouncedSessions( _token );
    }

    /// <summary>
    /// The id in use for this instance on the service, or <c>null</c> while
    /// not registered.
    /// </summary>
    public string? InstanceId => _instanceId;

    /// <summary>
    /// Takes the granted id as this instance's identity. An id that is empty,
    /// longer than 16 characters or not made of ASCII letters and digits
    /// cannot be shown; then the proposed one is kept and the refusal is
    /// named in the log.
    /// </summary>
    private string AcceptInstanceId( string? granted ) {
        if( IsShowableId( granted ) ) {
            return granted!;
        }

        // Only the length of a refused id is logged, never its content.
        _log.Warn( $"MCP service granted an instance id that cannot be shown " +
                   $"({ ( granted is null ? "null" : $"{granted.Length} characters" ) }). " +
                   $"Keeping this instance's own id '{ _proposedInstanceId }'." );
        return _proposedInstanceId;
    }

    private static bool IsShowableId( string? id ) {
        if( string.IsNullOrEmpty( id ) || id.Length > 16 ) {
            return false;
        }

        // Hyphens, spaces and non-ASCII letters such as 'é' make the id unshowable.
        foreach( char ch in id ) {
            if( !char.IsAsciiLetterOrDigit( ch ) ) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The id in use while registered, otherwise the id proposed for this
    /// instance.
    /// </summary>
    public string DisplayInstanceId => _instanceId ?? _proposedInstanceId;

    /// <summary>
    /// Raised, on a background thread, when the registration state of this
    /// instance with the service changes – connected or lost.
    /// </summary>
    public event EventHandler? Changed;

    /// <summary>
    /// Raised, on a background thread, when the service asks which instance
    /// should serve a waiting client. The host decides and calls
    /// <see cref="ActivateAsTargetAsync"/> as an answer.
    /// </summary>
    public event EventHandler<McpSelectionRequestedEventArgs>? SelectionRequested;

    /// <summary>
    /// Raised, on a background thread, when the service reports that a
    /// selection request has ended – the host should retract its prompt.
    /// </summary>
    public event EventHandler<McpSelectionEndedEventArgs>? SelectionEnded;

    /// <summary>The name this instance offers on the service.</summary>
    public string ServerName => _options.ServerName;

    /// <summary>
    /// Tells the service that this instance was activated by its user as the
    /// instance for one waiting client. Returns once the service has answered.
    /// Never throws.
    /// </summary>
    public async Task<McpSelectionOutcome> ActivateAsTargetAsync( string requestId ) {
        // A blank id fails before the service is contacted, and no pending entry is created.
        if( string.IsNullOrWhiteSpace( requestId ) ) {
            return McpSelectionOutcome.Failed;
        }

        Stream? connection;
        lock( _sync ) {
            connection = _connection;
        }

        // Not registered: there is no pipe to carry the activation.
        if( connection is null ) {
            return McpSelectionOutcome.Failed;
        }

        // Continuations run asynchronously, so completing the waiter from the reading loop does
        // not run the rest of this method on that loop's thread.
        TaskCompletionSource<McpServiceAckFrame> waiter = new( TaskCreationOptions.RunContinuationsAsynchronously );
        lock( _sync ) {
            // Only one activation per request id may be in flight.
            if( _pendingSelections.ContainsKey( requestId ) ) {
                // The duplicate is answered locally. The request already in flight keeps its entry
                // and receives the service's answer.
                return McpSelectionOutcome.TooLate;
            }

            _pendingSelections[ requestId ] = waiter;
        }

        try {
            using CancellationTokenSource timeout = new( SelectionAnswerTimeout );
            await WriteFrameAsync( connection, new McpServiceSelectFrame { RequestId = requestId }, timeout.Token )
                .ConfigureAwait( false );
            McpServiceAckFrame ack = await waiter.Task.WaitAsync( timeout.Token )
                .ConfigureAwait( false );

            if( ack.Ok ) {
                _log.Info( $"This instance was activated by its user for the waiting client " +
                           $"(selection { requestId })." );
                return McpSelectionOutcome.Activated;
            }

            // Only the code "tooLate" maps to TooLate. Any other refusal, including an abandoned
            // selection with no code, yields Failed.
            if( string.Equals( ack.Code, "tooLate", StringComparison.Ordinal ) ) {
                _log.Info( $"This instance was not activated for the waiting client: another " +
                           $"instance was quicker, or the deadline had passed (selection { requestId })." );
                return McpSelectionOutcome.TooLate;
            }

            _log.Warn( $"MCP service refused this instance for the waiting client: " +
                       $"{ack.Code ?? "no code" } - { ack.Message ?? "no message" }." );
            return McpSelectionOutcome.Failed;
        } catch( OperationCanceledException ) {
            _log.Warn( $"MCP service did not answer the activation of this instance " +
                       $"(selection { requestId }) within { SelectionAnswerTimeout.TotalSeconds:0} seconds." );
            return McpSelectionOutcome.Failed;
        } catch( Exception ex ) {
            _log.Warn( $"This instance could not be activated for the waiting client " +
                       $"(selection { requestId }).", ex );
            return McpSelectionOutcome.Failed;
        } finally {
            // Once removed, a late answer finds no waiter and DeliverSelectionAnswer drops it. If
            // AbandonPendingSelections already cleared the entry, this does nothing.
            lock( _sync ) {
                _pendingSelections.Remove( requestId );
            }
        }
    }

    /// <summary>True while the connection to the service is established.</summary>
    public bool IsRegistered {
        get {
            lock( _sync ) {
                return _connection is not null;
            }
        }
    }

    /// <summary>
    /// Starts the background loop that connects, registers and reconnects.
    /// Never throws for an unreachable service – without one it only logs
    /// quietly. Idempotent.
    /// </summary>
    public void Start() {
        // Start after DisposeAsync throws. After StopAsync has cleared _loop, Start may run again.
        ObjectDisposedException.ThrowIf( _disposed, this );
        lock( _sync ) {
            if( _loop is not null ) {
                return;
            }

            _cts  = new CancellationTokenSource();
            _loop = Task.Run( () => RunAsync( _cts.Token ) );
        }

        _log.Info( $"MCP service registration started: announcing as '{ _options.ServerName }' on pipe " +
                   $"'{ _options.ServicePipeName }'. The service is contacted when it is there, and " +
                   $"again every { RetryInterval.TotalSeconds:0} seconds while it is not." );
    }

    /// <summary>
    /// Sends a new display title to the service right away when registered;
    /// otherwise it is part of the next registration.
    /// </summary>
    public void UpdateTitle( string? title ) {
        Stream? connection;
        bool coupled;
        lock( _sync ) {
            // Ordinal comparison; null equals null. An unchanged title sends nothing.
            if( string.Equals( _title, title, StringComparison.Ordinal ) ) {
                return;
            }

            _title = title;
            connection = _connection;
            coupled = _coupled;
        }

        if( connection is not null ) {
            // The send is not awaited. SendUpdateAsync logs its own failures, and the values were
            // taken under the lock.
            _ = SendUpdateAsync( connection, title, coupled );
        }
    }

    /// <summary>
    /// Sends a new coupling state to the service right away when registered;
    /// otherwise it is part of the next registration.
    /// </summary>
    public void UpdateCoupled( bool coupled ) {
        Stream? connection;
        string? title;
        lock( _sync ) {
            // An unchanged state sends nothing.
            if( _coupled == coupled ) {
                return;
            }

            _coupled = coupled;
            connection = _connection;
            title = _title;
        }

        if( connection is not null ) {
            _ = SendUpdateAsync( connection, title, coupled );
        }
    }

    /// <summary>
    /// Never throws. A failed send is left for the next registration, which carries the current
    /// title and coupling state.
    /// </summary>
    async Task SendUpdateAsync( Stream connection, string? title, bool coupled ) {
        try {
            await WriteFrameAsync( connection, new McpServiceUpdateFrame {
                Title   = title,
                Coupled = coupled
            }, CancellationToken.None ).ConfigureAwait( false );
        } catch( Exception ex ) {
            _log.Info( $"MCP service registration: an update could not be sent ({ex.Message}). " +
                       $"It will be part of the next registration." );
        }
    }

    /// <inheritdoc cref="IMcpServiceAttachSource.TryClaim"/>
    public McpServiceOrigin? TryClaim( string sessionId, string token ) {
        return _announced.TryClaim( sessionId, token );
    }

    /// <summary>
    /// Stops the background loop and releases everything. After this call the
    /// service no longer offers new relay sessions for this instance.
    /// </summary>
    public async Task StopAsync() {
        CancellationTokenSource? cts;
        Task? loop;
        lock( _sync ) {
            // The fields are swapped out under the lock, so when StopAsync runs concurrently only
            // one caller cancels and awaits the loop.
            cts  = _cts;
            _cts = null;
            loop = _loop;
            _loop = null;
        }

        if( cts is not null ) {
            // Cancel comes before Dispose, so the loop sees the stop request. Then the loop is
            // awaited, so StopAsync returns only after the connection cleanup has finished.
            cts.Cancel();
            try {
                cts.Dispose();
            } catch {
                // best effort
            }
        }

        if( loop is not null ) {
            try {
                await loop.ConfigureAwait( false );
            } catch( OperationCanceledException ) {
                // cancellation through StopAsync is the normal path
            } catch( Exception ex ) {
                _log.Warn( "MCP service registration loop ended with an error.", ex );
            }
        }
    }

    async Task RunAsync( CancellationToken ct ) {
        // The absence of the service is logged once per streak of failed connects. Any round that
        // reaches a service resets the flag.
        bool reportedUnreachable = false;
        while( !ct.IsCancellationRequested ) {
            try {
                bool reachable = await RegisterAndServeAsync( ct ).ConfigureAwait( false );
                if( reachable ) {
                    reportedUnreachable = false;
                } else if( !reportedUnreachable ) {
                    _log.Info( $"MCP service registration: no service on pipe " +
                               $"'{ _options.ServicePipeName }' yet. Retrying quietly." );
                    reportedUnreachable = true;
                }
            } catch( OperationCanceledException ) {
                // The host's cancellation, possibly rethrown from RegisterAndServeAsync, ends the
                // loop.
                break;
            } catch( Exception ex ) {
                _log.Warn( "MCP service registration failed; it will be retried.", ex );
            }

            try {
                // The pause also follows a round that ended after a working registration. A lost
                // service is therefore contacted again only after RetryInterval.
                await Task.Delay( RetryInterval, ct ).ConfigureAwait( false );
            } catch( OperationCanceledException ) {
                break;
            }
        }
    }

    /// <summary>
    /// One registration round. Returns <see langword="false"/> when no
    /// service accepted the connection, <see langword="true"/> when one was
    /// reached (after the connection or the host ended it).
    /// </summary>
    private async Task<bool> RegisterAndServeAsync( CancellationToken ct ) {
        // CurrentUserOnly limits the pipe to the current user. A service pipe owned by another
        // account makes ConnectAsync throw UnauthorizedAccessException.
        NamedPipeClientStream client = new(
            ".",
            _options.ServicePipeName,
            PipeDirection.InOut,
            PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous );

        Exception? failure = null;
        bool   everReached = false; // true once a service was reached
        try {
            // The connect ends after ConnectTimeout or when the host stops, whichever comes first.
            using( CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource( ct ) ) {
                timeout.CancelAfter( ConnectTimeout );
                try {
                    await client.ConnectAsync( timeout.Token ).ConfigureAwait( false );
                } catch( UnauthorizedAccessException ex ) {
                    _log.Warn( $"MCP service registration: the pipe '{ _options.ServicePipeName }' " +
                               $"exists but refuses this account. A service running under a different " +
                               $"user cannot serve this instance.", ex );
                    // This counts as reached, so the quiet "no service yet" message is not logged.
                    // The warning repeats every round instead.
                    return everReached = true;
                } catch( Exception ) when( !ct.IsCancellationRequested ) {
                    return false;
                }
            }

            string? title;
            bool coupled;
            // The title and coupling state are read under the lock, so the registration carries
            // the latest values.
            lock( _sync ) {
                title = _title;
                coupled = _coupled;
            }

            McpServiceRegisterFrame register = new() {
                Server     = _options.ServerName,
                InstanceId = _proposedInstanceId,
                Display    = _options.Display,
                Title      = title,
                Coupled    = coupled,
                Attach     = new McpServiceAttachAddress {
                    Kind    = "channel",
                    Channel = "pipe:" + _options.ChannelPipeName
                },
                Limits     = new McpServiceLimits {
                    MaxSessions = _options.MaxSessions
                },
                Token      = _token
            };

            await WriteFrameAsync( client, register, ct ).ConfigureAwait( false );
            string? ackLine = await McpServiceFrameIo.ReadLineAsync( client, ct ).ConfigureAwait( false );
            // A null line means the service closed the pipe before answering.
            McpServiceAckFrame? ack = ackLine is null
                ? null
                : McpServiceFrameIo.Parse<McpServiceAckFrame>( ackLine );

            // A refusal still counts as reached, and the round ends here.
            if( ack is null || !ack.Ok ) {
                _log.Warn( $"MCP service refused the registration: " +
                           $"{ack?.Code ?? "no answer"} - { ack?.Message ?? "connection closed" }." );
                return everReached = true;
            }

            _instanceId = AcceptInstanceId( ack.InstanceId );
            lock( _sync ) {
                // The connection is published only after the ack. Until then, activations fail and
                // updates stay local.
                _connection = client;
            }

            _log.Info( $"MCP service registration accepted as '{ _options.ServerName }' " +
                       $"(instance { _instanceId }). Clients reach this instance through the " +
                       $"service; the direct path stays available." );
            // Raised after the connection is set, so handlers already see IsRegistered as true.
            RaiseChanged();

            await ServeAnnouncementsAsync( client, ct ).ConfigureAwait( false);
            return everReached = true;
        } catch( Exception ex ) {
            // The exception is kept until the finally block has cleaned up, then rethrown below.
            failure = ex;
        } finally {
            bool wasRegistered;
            lock( _sync ) {
                // The connection is cleared first, so new activations and updates stop using the
                // pipe before it is disposed.
                wasRegistered = _connection is not null;
                _connection = null;
            }

            // Sessions announced over this connection can no longer be claimed.
            _announced.Clear();
            AbandonPendingSelections();
            // DisplayInstanceId falls back to the proposed id.
            _instanceId = null;
            await client.DisposeAsync().ConfigureAwait( false );

            // Changed fires only if a registration had been published. A refused or failed connect
            // raises nothing.
            if( wasRegistered ) {
                RaiseChanged();
            }
        }

        if( failure is not null ) {
            // Rethrow so the outer loop logs it.
            ExceptionDispatchInfo.Capture( failure ).Throw();
        }

        return everReached;
    }

    /// <summary>
    /// Ends every selection still waiting for an answer with a refusal: the
    /// connection is gone, no answer can arrive anymore.
    /// </summary>
    private void AbandonPendingSelections() {
        List<TaskCompletionSource<McpServiceAckFrame>> pending;
        lock( _sync ) {
            if( _pendingSelections.Count == 0 ) {
                return;
            }

            // The waiters are copied and cleared under the lock, and completed outside it.
            pending = [ .. _pendingSelections.Values ];
            _pendingSelections.Clear();
        }

        foreach( TaskCompletionSource<McpServiceAckFrame> waiter in pending ) {
            // TrySetResult, because a waiter may already hold a real answer. The refusal has no
            // code, so ActivateAsTargetAsync returns Failed.
            waiter.TrySetResult( new McpServiceAckFrame {
                Ok      = false,
                Message = "The registration at the service ended before it answered."
            } );
        }
    }

    /// <summary>
    /// Reads session announcements and selection frames until the
    /// connection closes or the host stops.
    /// </summary>
    private async Task ServeAnnouncementsAsync( Stream connection, CancellationToken ct ) {
        while( !ct.IsCancellationRequested ) {
            string? line;
            try {
                line = await McpServiceFrameIo.ReadLineAsync( connection, ct ).ConfigureAwait( false );
            } catch( IOException ) {
                break;
            }

            if( line is null ) {
                break; // the service closed the connection
            }

            McpServiceFrameHeader? header = McpServiceFrameIo.Parse<McpServiceFrameHeader>( line );
            // A line that cannot be parsed is skipped, and the connection stays up.
            if( header is null ) {
                continue;
            }

            if( header.Op == "session-open" ) {
                // Awaited inline, so the ack is written before the next frame is read.
                await AcceptAnnouncementAsync( connection, line, ct ).ConfigureAwait( false );
            } else if( header.Op == "select-wanted" ) {
                RaiseSelectionRequested( line );
            } else if( header.Op == "select-done" ) {
                RaiseSelectionEnded( line );
            } else if( header.Op == null ) {
                // No op: an answer to an earlier selection of this instance.
                DeliverSelectionAnswer( line );
            }
        }
    }

    private async Task AcceptAnnouncementAsync( Stream connection, string line, CancellationToken ct ) {
        McpServiceSessionOpenFrame? open = McpServiceFrameIo.Parse<McpServiceSessionOpenFrame>( line );
        if( open is null || string.IsNullOrWhiteSpace( open.SessionId ) ) {
            await WriteFrameAsync( connection, new McpServiceAckFrame {
                Ok      = false,
                Code    = "badRequest",
                Message = "The session announcement could not be read."
            }, ct ).ConfigureAwait( false );
            return;
        }

        // Ordinal comparison. A mismatching announcement is refused and never recorded.
        if( !string.Equals( open.Token, _token, StringComparison.Ordinal ) ) {
            _log.Warn( $"MCP service registration: a session announcement carried the wrong token " +
                       $"and was refused (session { open.SessionId })." );
            await WriteFrameAsync( connection, new McpServiceAckFrame {
                Ok      = false,
                Code    = "notTrusted",
                Message = "The token does not belong to this application."
            }, ct ).ConfigureAwait( false );
            return;
        }

        // The session is recorded before the ack is written, so it is already claimable when the
        // service learns it was accepted.
        _announced.Announce( open.SessionId, open.Origin );
        _log.Info( $"MCP service announced session { open.SessionId } " +
                   $"({ open.Origin?.ToString() ?? "no origin" })." );
        await WriteFrameAsync( connection, new McpServiceAckFrame { Ok = true }, ct ).ConfigureAwait( false );
    }

    /// <summary>
    /// Wakes the waiter for a selection answer by its frame. Returns false
    /// when nobody waits for it anymore – the prompt it answered already
    /// expired on this side.
    /// </summary>
    private bool DeliverSelectionAnswer( string line ) {
        McpServiceAckFrame? ack = McpServiceFrameIo.Parse<McpServiceAckFrame>( line );
        if( ack is null || string.IsNullOrEmpty( ack.RequestId ) ) {
            return false;
        }

        TaskCompletionSource<McpServiceAckFrame>? waiter;
        lock( _sync ) {
            // The waiter is looked up under the lock and completed outside it. It stays in the
            // dictionary until its activation's finally block removes it.
            if( !_pendingSelections.TryGetValue( ack.RequestId, out waiter ) ) {
                return false;
            }
        }

        // This returns false when the waiter was already completed, for example abandoned.
        return waiter.TrySetResult( ack );
    }

    /// <summary>Relays a "the service wants to know which instance is the target" frame.</summary>
    private void RaiseSelectionRequested( string line ) {
        McpServiceSelectWantedFrame? want = McpServiceFrameIo.Parse<McpServiceSelectWantedFrame>( line );
        if( want is null || string.IsNullOrWhiteSpace( want.RequestId ) ) {
            _log.Warn( "MCP service sent an instance selection request that could not be read." );
            return;
        }

        _log.Info( $"MCP service asks which instance should serve a waiting client " +
                   $"(selection { want.RequestId }, { want.Origin?.ToString() ?? "no origin" }, " +
                   $"{ Math.Max( 0, want.ExpiresInSeconds ) }s)." );
        try {
            SelectionRequested?.Invoke(
                this,
                new McpSelectionRequestedEventArgs( want.RequestId, want.Origin, Math.Max( 0, want.ExpiresInSeconds ) ) );
        } catch( Exception ex ) {
            _log.Warn( "A handler of an MCP instance selection request failed.", ex );
        }
    }

    /// <summary>Relays a "this request no longer needs the answer" frame.</summary>
    private void RaiseSelectionEnded( string line ) {
        McpServiceSelectDoneFrame? done = McpServiceFrameIo.Parse<McpServiceSelectDoneFrame>( line );
        if( done is null || string.IsNullOrWhiteSpace( done.RequestId ) ) {
            return;
        }

        try {
            SelectionEnded?.Invoke( this, new McpSelectionEndedEventArgs( done.RequestId ) );
        } catch( Exception ex ) {
            _log.Warn( "A handler of an MCP instance selection end failed.", ex );
        }
    }

    private void RaiseChanged() {
        try {
            Changed?.Invoke( this, EventArgs.Empty );
        } catch( Exception ex ) {
            _log.Warn( "A handler of the MCP service registration state failed.", ex );
        }
    }

    private async Task WriteFrameAsync<T>( Stream connection, T frame, CancellationToken ct ) {
        // Acks from the reading loop, activations and updates all write to one pipe. Serializing
        // them keeps each frame's line whole.
        await _writeLock.WaitAsync( ct ).ConfigureAwait( false );
        try {
            await McpServiceFrameIo.WriteAsync( connection, frame, ct ).ConfigureAwait( false );
        } finally {
            _writeLock.Release();
        }
    }

    public async ValueTask DisposeAsync() {
        if( _disposed ) {
            return;
        }

        // The flag is set before stopping, so Start throws from now on. The write lock is disposed
        // only after the loop has ended.
        _disposed = true;
        await StopAsync().ConfigureAwait( false );
        _writeLock.Dispose();
    }
}

/// <summary>
/// Sent by <see cref="McpServiceRegistrar.SelectionRequested"/> when the
/// service asks which instance should serve a waiting client.
/// </summary>
public sealed class McpSelectionRequestedEventArgs : EventArgs {
    public McpSelectionRequestedEventArgs( string requestId, McpServiceOrigin? origin, int expiresInSeconds ) {
        RequestId = requestId;
        Origin = origin;
        ExpiresInSeconds = expiresInSeconds;
    }

    /// <summary>The request id the eventual activation must quote.</summary>
    public string RequestId { get; }

    /// <summary>What the waiting client is, or <see langword="null"/>.</summary>
    public McpServiceOrigin? Origin { get; }

    /// <summary>Seconds until the service stops expecting the activation.</summary>
    public int ExpiresInSeconds { get; }
}

/// <summary>
/// Sent by <see cref="McpServiceRegistrar.SelectionEnded"/> when a selection
/// prompt is no longer needed.
/// </summary>
public sealed class McpSelectionEndedEventArgs : EventArgs {
    public McpSelectionEndedEventArgs( string requestId ) {
        RequestId = requestId;
    }

    /// <summary>The request id.</summary>
    public string RequestId { get; }
}

/// <summary>Options for one instance's registration with the service.</summary>
public sealed class McpServiceRegistrarOptions {
    /// <summary>
    /// Routing name under which clients can reach this instance. Required.
    /// </summary>
    public required string ServerName { get; init; }

    /// <summary>Readable name of the instance's application for listings.</summary>
    public string? Display { get; init; }

    /// <summary>Initial display title of the instance.</summary>
    public string? Title { get; init; }

    /// <summary>Channel pipe name the service relays to (without prefix).</summary>
    public required string ChannelPipeName { get; init; }

    /// <summary>Open-session limit of this instance; default 4.</summary>
    public int MaxSessions { get; init; } = 4;

    /// <summary>Name of the service pipe; default <c>dorvitec-mcp-service</c>.</summary>
    public string ServicePipeName { get; init; } = "dorvitec-mcp-service";

    /// <summary>
    /// Checks the options once, at construction.
    /// </summary>
    internal void Validate() {
        // Each check throws ArgumentException, so a bad option fails in the registrar's
        // constructor.
        if( string.IsNullOrWhiteSpace( ServerName ) ) {
            throw new System.ArgumentException( "ServerName must not be empty." );
        }

        if( string.IsNullOrWhiteSpace( ChannelPipeName ) ) {
            throw new System.ArgumentException( "ChannelPipeName must not be empty." );
        }

        if( string.IsNullOrWhiteSpace( ServicePipeName ) ) {
            throw new System.ArgumentException( "ServicePipeName must not be empty." );
        }

        // At least one session; the default is 4.
        if( MaxSessions < 1 ) {
            throw new System.ArgumentException( "MaxSessions must be at least 1." );
        }
    }
}
