using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using dorvitec.SylaNo.Logging;
using dorvitec.SylaNo.Service;
using dorvitec.SylaNo.Tools;
using dorvitec.SylaNo.Transport;

namespace dorvitec.SylaNo.Hosting;

/// <summary>
/// Owns the listener, accepts sessions and runs one SylaNo per session.
/// The manager never sees any of this: it starts and stops the host.
/// </summary>
public sealed class McpServerHost : IAsyncDisposable, IMcpUserPrompt, IMcpCallQueue
{
    /// <summary>The value a confirmation prompt answers with when the client accepts it.</summary>
    public const string ConfirmedValue = "confirmed";

    // A listener that fails keeps retrying after a pause that grows up to a
    // cap. Restarting it instead would drop connections that are not a
    // problem and would signal a recovery that is only a guess.
    private static readonly TimeSpan FirstRetryDelay = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan MaxRetryDelay = TimeSpan.FromSeconds(5);

    // A keep alive watch that has not stopped within this long is abandoned,
    // so cleanup of the session is not delayed beyond it.
    private static readonly TimeSpan KeepAliveStopTimeout = TimeSpan.FromSeconds(5);

    // Sending the cancellation notification is best effort; a client that does
    // not take it must not hold the reply it is waiting for.
    private static readonly TimeSpan CancellationSendTimeout = TimeSpan.FromSeconds(2);

    private readonly McpServerHostOptions _options;
    private readonly IMcpLog _log;
    private readonly McpCallGate _gate;

    // The accept loop and everything it starts are tied to this token: one
    // Stop call is enough to bring the whole host down.
    private CancellationTokenSource _cts = null!;
    private Task? _acceptLoop;
    private readonly object _sync = new();
    private int _activeSessions;
    private bool _disposed;

    // Sessions that are open right now and how each one reached the server,
    // kept for the window that shows who is holding them. The window reads
    // these on its own thread; the session threads write them, hence the
    // concurrent map.
    private readonly ConcurrentDictionary<string, bool> _openSessions = new(StringComparer.Ordinal);

    // The live SylaNo of each open session, kept so the host can ask the
    // client questions that belong to that session. It also carries how the
    // session reached the server and the token its own loop runs on, so
    // ending it can end exactly that client and nobody else.
    private readonly ConcurrentDictionary<string, McpSessionChannel> _sessionServers
        = new(StringComparer.Ordinal);

    /// <summary>
    /// What the host keeps for each open session: its SylaNo, the token
    /// that ends that session alone, and how it reached us. Cancelling the
    /// ending token tears down only this client's loop; it raises nothing, so
    /// the host stays up and every other session keeps talking.
    /// </summary>
    private readonly record struct McpSessionChannel(
        McpServer Server,
        CancellationToken SessionEnded,
        CancellationTokenSource Ending,
        bool ThroughService);

    public McpServerHost(McpServerHostOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        options.Validate();
        _options = options;
        _log = options.Log;
        // One gate is shared by all sessions; each session's share is dropped through
        // ForgetSession when it closes.
        _gate = new McpCallGate(options.Limits, options.ServerName);
    }

    /// <summary>Endpoint the listener is bound to; stable before and after Start.</summary>
    public string Endpoint => _options.Listener.Endpoint;

    public bool IsRunning
    {
        get
        {
            lock (_sync)
            {
                // A loop that ended on its own reads as not running, yet _acceptLoop is still set,
                // so Start keeps refusing until StopAsync clears it.
                return _acceptLoop is { IsCompleted: false };
            }
        }
    }

    /// <summary>Number of sessions currently being served. Read it for logging; do not rely on it for control flow.</summary>
    public int ActiveSessionCount => Volatile.Read(ref _activeSessions);

    /// <summary>How many MCP sessions are open and how they reached us: through the service or straight in over TCP.</summary>
    public McpSessionSummary DescribeSessions()
    {
        int serviceRouted = 0;
        int total = 0;

        // Enumeration does not lock out writers, so the two counts are each taken during the walk
        // and may not match one instant.
        foreach (KeyValuePair<string, bool> entry in _openSessions)
        {
            total++;

            if (entry.Value)
            {
                serviceRouted++;
            }
        }

        // MaxSessions is returned with the counts so the window can show how many slots are left.
        return new McpSessionSummary(total, serviceRouted, _options.Limits.MaxSessions);
    }

    /// <summary>
    /// How a session reached the server: through the service, or straight in over TCP.
    /// <c>null</c> when the session is not open.
    /// </summary>
    public bool? IsSessionViaService(string sessionId)
    {
        if (string.IsNullOrEmpty(sessionId))
        {
            return null;
        }

        return _openSessions.TryGetValue(sessionId, out bool viaService) ? viaService : null;
    }

    /// <summary>
    /// The name and version the client sent when it connected, one line for
    /// the windows that list the sessions. <c>null</c> when the session is not
    /// open or the client gave no name.
    /// </summary>
    public string? DescribeClient(string sessionId)
    {
        if (string.IsNullOrEmpty(sessionId))
        {
            return null;
        }

        if (!_sessionServers.TryGetValue(sessionId, out McpSessionChannel channel))
        {
            return null;
        }

        try
        {
            string? name = channel.Server?.ClientInfo?.Name;

            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            string? version = channel.Server?.ClientInfo?.Version;

            return string.IsNullOrWhiteSpace(version)
                ? name.Trim()
                : name.Trim() + " " + version.Trim();
        }
        catch (Exception exception)
        {
            // Read once the protocol has ended on its transport; a client that
            // vanished mid-read must not cost the window its refresh.
            _log.Warn($"MCP session {sessionId} client name could not be read.", exception);
            return null;
        }
    }

    private void NotifySessionsChanged()
    {
        if (_options.SessionsChanged is null)
        {
            return;
        }

        try
        {
            _options.SessionsChanged();
        }
        catch (Exception exception)
        {
            // The display is not worth a running host.
            _log.Warn("The sessions changed callback failed.", exception);
        }
    }

    private void NotifyListenerStopped(Exception? error)
    {
        if (_options.ListenerStopped is null)
        {
            return;
        }

        try
        {
            _options.ListenerStopped(error);
        }
        catch (Exception exception)
        {
            // The owner's handling of the stop is not worth letting the accept
            // loop throw past the point where it was preserved.
            _log.Warn("The listener stopped callback failed.", exception);
        }
    }

    /// <summary>
    /// Records what the client announced about itself at connect time: its
    /// name and version, whether it honours elicitation prompts. A client that
    /// sent no client information is not recorded.
    /// </summary>
    private void LogClientCapabilities(string sessionId, McpServer server)
    {
        try
        {
            if (server?.ClientInfo is not { } info)
            {
                return;
            }

            ClientCapabilities? capabilities = server.ClientCapabilities;

            string[] honoured = capabilities is null
                ? []
                : new[]
                {
                    capabilities.Elicitation is not null ? "elicitation" : null,
                    capabilities.Experimental is not null ? "experimental" : null,
                }
                .Where(entry => entry is not null)
                .ToArray()!;

            _log.Info(
                $"MCP session {sessionId} client '{info.Name}' {info.Version}, capabilities: " +
                $"{(honoured.Length == 0 ? "none" : string.Join(", ", honoured))}.");
        }
        catch (Exception exception)
        {
            _log.Warn($"MCP session {sessionId} client capabilities could not be recorded.", exception);
        }
    }

    public void Start()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        lock (_sync)
        {
            if (_acceptLoop is not null)
            {
                throw new InvalidOperationException("Host is already running.");
            }

            _cts = new CancellationTokenSource();
            // Binding here, not lazily in the loop: a port that cannot be used
            // must fail Start, where the manager can see it, instead of
            // surfacing later inside the loop.
            _options.Listener.Start();
            _acceptLoop = Task.Run(() => AcceptLoopAsync(_cts.Token));
        }

        _log.Info($"SylaNo listening on '{Endpoint}' (limits: {_options.Limits}).");
    }

    public async Task StopAsync()
    {
        Task? loop;

        lock (_sync)
        {
            if (_acceptLoop is null)
            {
                return;
            }

            loop = _acceptLoop;
        }

        _log.Info("SylaNo stopping.");

        try
        {
            // The token is cancelled first so the loop can see it; awaiting the loop before that
            // would not return.
            await _cts.CancelAsync().ConfigureAwait(false);
            await loop.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Expected: the loop observes the cancellation.
        }
        catch (Exception exception)
        {
            _log.Warn("MCP accept loop did not end cleanly.", exception);
        }

        lock (_sync)
        {
            // Cleared so Start can run again after a stop, with a new token source.
            _acceptLoop = null;
        }

        _log.Info("SylaNo stopped.");
    }

    private async Task AcceptLoopAsync(CancellationToken ct)
    {
        // Backoff starts short so a one-off failure costs little, and resets
        // once a session is accepted again.
        TimeSpan retryDelay = FirstRetryDelay;
        int consecutiveFailures = 0;

        while (!ct.IsCancellationRequested)
        {
            IMcpTransportSession? session;

            try
            {
                session = await _options.Listener.AcceptAsync(ct).ConfigureAwait(false);

                // Backoff resets only on a successful accept, not on time passing.
                if (consecutiveFailures > 0)
                {
                    _log.Info(
                        $"MCP accept recovered after {consecutiveFailures} failed attempt(s).");

                    consecutiveFailures = 0;
                    retryDelay = FirstRetryDelay;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the loop without calling ListenerStopped; only an unexpected
                // exception reports a stop.
                break;
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch (IOException exception)
            {
                // Per-connection faults belong to one client; listening
                // continues.
                consecutiveFailures++;

                // The first failure in a row is logged at once, then only
                // every twentieth, so a client retrying onto a refused
                // connection cannot bury everything else in this log.
                if (consecutiveFailures == 1 || consecutiveFailures % 20 == 0)
                {
                    _log.Warn(
                        $"MCP accept failed ({consecutiveFailures} in a row); listening again in " +
                        $"{retryDelay.TotalMilliseconds:0} ms.",
                        exception);
                }

                try
                {
                    await Task.Delay(retryDelay, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                // The delay doubles up to the cap: 250, 500, 1000, 2000, 4000, then 5000 ms from
                // there on. The warning above reports the delay before it is doubled.
                retryDelay = TimeSpan.FromTicks(Math.Min(retryDelay.Ticks * 2, MaxRetryDelay.Ticks));
                continue;
            }
            catch (Exception exception)
            {
                // The loop cannot tell a recoverable fault from a shut down
                // listener here, so it stops instead of retrying against
                // something that no longer exists.
                _log.Error("MCP accept failed; listener stops.", exception);
                NotifyListenerStopped(exception);
                break;
            }

            // A null session ends the loop without a ListenerStopped call.
            if (session is null)
            {
                // The listener signalled its own end: there is nothing left
                // to accept.
                break;
            }

            // The slot is reserved before the check, so two accepts cannot both see room. With
            // MaxSessions 4 and four sessions open, the fifth raises the count to 5, fails the
            // check and puts it back to 4. Every increment that passes is paired with the one
            // decrement in RunSessionAsync's finally.
            if (Interlocked.Increment(ref _activeSessions) > _options.Limits.MaxSessions)
            {
                Interlocked.Decrement(ref _activeSessions);

                _log.Warn(
                    $"MCP connection from {Describe(session)} refused: session limit " +
                    $"({_options.Limits.MaxSessions}) reached.");

                await SafeDisposeAsync(session).ConfigureAwait(false);
                continue;
            }

            // Sessions are independent: one that is slow or broken must not
            // delay accepting the next client.
            _ = Task.Run(() => RunSessionAsync(session, ct));
        }
    }

    private async Task RunSessionAsync(IMcpTransportSession session, CancellationToken ct)
    {
        bool opened = false;
        bool serviceRouted = false;
        McpServiceOrigin? origin = null;

        try
        {
            Stream input = session.Stream;

            if (_options.AttachSource is not null)
            {
                McpAttachResult attached = await McpAttachHandshake
                    .ReadAsync(session.Stream, _options.AttachSource, ct)
                    .ConfigureAwait(false);

                // Returning here still runs the finally: the slot is returned and the session
                // disposed, but opened is false.
                if (attached.IsRefused)
                {
                    _log.Warn($"MCP connection from {Describe(session)} refused: {attached.Refusal}");
                    return;
                }

                // The handshake hands back the stream to read the protocol from, which may differ
                // from session.Stream. An attach source that reports no origin still counts as the
                // direct path.
                input = attached.Input;
                origin = attached.Origin;
                serviceRouted = origin is not null;

                _log.Info(
                    $"MCP session {session.SessionId} opened by {Describe(session)} " +
                    $"({(origin is not null ? "through the service: " + origin : "direct path")}).");
            }
            else
            {
                _log.Info($"MCP session {session.SessionId} opened by {Describe(session)}.");
            }

            opened = true;
            // Written before the callback fires so the window reads the new session when it
            // refreshes.
            _openSessions[session.SessionId] = serviceRouted;
            NotifySessionsChanged();

            var tools = new List<McpServerTool>();

            foreach (McpToolDefinition definition in _options.ToolProvider.GetTools())
            {
                if (definition is null)
                {
                    continue;
                }

                tools.Add(new McpToolAdapter(
                    definition,
                    session,
                    _gate,
                    _options.Limits,
                    _log,
                    _options.ActivityObserver));
            }

            var toolCollection = new McpServerPrimitiveCollection<McpServerTool>();

            foreach (McpServerTool tool in tools)
            {
                toolCollection.Add(tool);
            }

            var serverOptions = new McpServerOptions
            {
                ServerInfo = new Implementation
                {
                    Name = _options.ServerName,
                    Version = _options.ServerVersion,
                },

                // Built per session.
                ServerInstructions = BuildInstructions(session.SessionId),

                ProtocolVersion = "2025-11-25",

                Capabilities = new ServerCapabilities
                {
                    Tools = new ToolsCapability(),
                },

                ToolCollection = toolCollection,
            };

            var guarded = new MessageSizeGuardStream(input, _options.Limits.MaxRequestBytes);

            // Reads go through the handshake's input and the size guard; replies go straight to
            // session.Stream.
            await using var transport = new StreamServerTransport(guarded, session.Stream, _options.ServerName);

            await using McpServer server = McpServer.Create(transport, serverOptions);

            // A session gets its own token so ending it can bring this
            // client's loop down without raising the application-wide
            // cancellation: that one means the shutdown, and only the host
            // should see it. Linked to the host token so a shutdown still
            // tears every session down.
            using var sessionCts = CancellationTokenSource.CreateLinkedTokenSource(ct);

            Task keepAlive = WatchClientAsync(server, session.SessionId, sessionCts, origin);

            // Registered only after the server is created and its token exists, so AskAsync never
            // finds a session without a server.
            _sessionServers[session.SessionId] = new McpSessionChannel(
                server,
                sessionCts.Token,
                sessionCts,
                serviceRouted);
            try
            {
                await server.RunAsync(sessionCts.Token).ConfigureAwait(false);
            }
            finally
            {
                try
                {
                    // The session token is cancelled first so the watch loop sees it and leaves;
                    // waiting on it before that would always run into the timeout.
                    await sessionCts.CancelAsync().ConfigureAwait(false);
                    // After a timeout the watch task is left running with a cancelled token;
                    // nothing awaits it again.
                    await keepAlive.WaitAsync(KeepAliveStopTimeout).ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                    _log.Warn(
                        $"The keep alive watch of MCP session {session.SessionId} did not stop " +
                        $"within {KeepAliveStopTimeout.TotalSeconds:0} s; the session is cleaned " +
                        $"up regardless.");
                }
                catch (Exception exception)
                {
                    _log.Warn($"The keep alive watch of MCP session {session.SessionId} did not end cleanly.", exception);
                }

                // Called after RunAsync, so it logs whatever the client announced during the
                // session; a client that never initialized leaves no line.
                LogClientCapabilities(session.SessionId, server);
            }
        }
        catch (OperationCanceledException)
        {
            // Expected on shutdown.
        }
        catch (Exception exception)
        {
            _log.Warn($"MCP session {session.SessionId} ended with an error.", exception);
        }
        finally
        {
            // Removed without checking opened: the channel is only added once the server exists,
            // so this may find nothing. The entry outlives the await using of the server, and
            // AskAsync treats ObjectDisposedException as no answer for that stretch.
            _sessionServers.TryRemove(session.SessionId, out _);

            // The open list, the gate and the callbacks only hear about sessions that got past the
            // handshake; a refused connection leaves no trace in them.
            if (opened)
            {
                _openSessions.TryRemove(session.SessionId, out _);
                // Releases what the gate holds for this session, so a later session with the same
                // id starts fresh.
                _gate.ForgetSession(session.SessionId);
                NotifySessionClosed(session.SessionId);
                NotifySessionsChanged();
            }

            // Runs for every session that passed the limit check, including ones the attach
            // handshake refused or that threw before opening, so the slot is always returned.
            Interlocked.Decrement(ref _activeSessions);
            await SafeDisposeAsync(session).ConfigureAwait(false);

            if (opened)
            {
                _log.Info($"MCP session {session.SessionId} closed.");
            }
        }
    }

    /// <summary>
    /// Cancels the sessions that came in through the service and leaves the
    /// ones on the direct TCP path running: the service was their path in, and
    /// without it they have nothing left to say.
    /// </summary>
    public async Task<int> EndServiceSessionsAsync()
    {
        int ended = 0;

        foreach (KeyValuePair<string, McpSessionChannel> entry in _sessionServers)
        {
            if (!entry.Value.ThroughService)
            {
                continue;
            }

            try
            {
                // Counted when the cancel is issued, even if that session was already closing by
                // itself.
                await entry.Value.Ending.CancelAsync().ConfigureAwait(false);
                ended++;
            }
            catch (ObjectDisposedException)
            {
                // Finished between the look and the cancel.
            }
            catch (Exception exception)
            {
                _log.Warn(
                    $"MCP session {entry.Key} could not be ended after the service was lost.",
                    exception);
            }
        }

        if (ended > 0)
        {
            _log.Info(
                $"MCP: the service is gone, so {ended} session(s) that came through it were " +
                $"ended. Sessions on the direct path are unaffected.");
        }

        return ended;
    }

    /// <summary>
    /// Asks the client behind one MCP session for a line of text, through the
    /// MCP elicitation primitive. Falls back to the caller's offer when the
    /// session is unknown, the client is silent, or it declines: the caller
    /// still gets the default it would have offered on its own.
    /// </summary>
    public async Task<McpPromptResult> AskForTextAsync(
        string sessionId,
        McpTextPrompt prompt,
        CancellationToken ct)
    {
        if (prompt is null)
        {
            return McpPromptResult.Unavailable();
        }

        // An unnamed field is sent as "value"; the answer is read back under the same name.
        string field = string.IsNullOrWhiteSpace(prompt.FieldName) ? "value" : prompt.FieldName;

        return await AskAsync(
            sessionId,
            prompt.Message,
            field,
            new ElicitRequestParams.StringSchema
            {
                Title = prompt.FieldTitle,
                Description = prompt.FieldDescription,
                MinLength = prompt.MinLength,
                MaxLength = prompt.MaxLength,
            },
            prompt.Deadline,
            acceptedWithoutValue: null,
            ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Asks the client to pick one of a fixed set of options, through the MCP
    /// elicitation primitive. Falls back to the caller's offer when the
    /// session is unknown, the client is silent, or it declines.
    /// </summary>
    public async Task<McpPromptResult> AskForChoiceAsync(
        string sessionId,
        McpChoicePrompt prompt,
        CancellationToken ct)
    {
        // With no options there is nothing to pick, so the client is never asked.
        if (prompt?.Options is null || prompt.Options.Count == 0)
        {
            return McpPromptResult.Unavailable();
        }

        string field = string.IsNullOrWhiteSpace(prompt.FieldName) ? "choice" : prompt.FieldName;

        // Untitled on purpose: the option text alone carries the meaning, so
        // a client that shows titles and one that shows values read the same.
        var schema = new ElicitRequestParams.UntitledSingleSelectEnumSchema
        {
            Title = prompt.FieldTitle,
            Description = prompt.FieldDescription,
            Default = prompt.DefaultValue,
        };

        // Only option values are sent; the client shows these as the choices.
        schema.Enum = prompt.Options.Select(option => option.Value).ToList();

        McpPromptResult result = await AskAsync(
            sessionId,
            prompt.Message,
            field,
            schema,
            prompt.Deadline,
            prompt.AcceptedWithoutValue,
            ct).ConfigureAwait(false);

        if (result.Outcome != McpPromptOutcome.Answered)
        {
            return result;
        }

        // A value the dialog never offered is not an answer to what was asked,
        // whatever the client sent it. Taking it would run a choice the server
        // never named.
        if (!prompt.Options.Any(option =>
                string.Equals(option.Value, result.Value, StringComparison.Ordinal)))
        {
            _log.Info(
                $"MCP session {sessionId}: the client answered a choice with a value that was " +
                $"not offered. Treated as no answer.");

            return McpPromptResult.Unavailable();
        }

        return result;
    }

    /// <summary>
    /// Asks the client for a confirmation, through the MCP elicitation
    /// primitive. Without a client that can answer, the caller's fallback
    /// answer applies.
    /// </summary>
    public async Task<McpPromptResult> AskForConfirmationAsync(
        string sessionId,
        McpConfirmationPrompt prompt,
        CancellationToken ct)
    {
        if (prompt is null || string.IsNullOrWhiteSpace(prompt.Message))
        {
            return McpPromptResult.Unavailable();
        }

        return await AskAsync(
            sessionId,
            prompt.Message,
            field: null,
            schema: null,
            prompt.Deadline,
            acceptedWithoutValue: ConfirmedValue,
            ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Holds pending client calls back while the user answers a question the
    /// client cannot put in front of them, so user time is not taken from the
    /// deadlines. The window decides when the hold lifts.
    /// </summary>
    public IDisposable HoldForUserChoice() => _gate.HoldForUserChoice();

    private async Task<McpPromptResult> AskAsync(
        string sessionId,
        string message,
        string? field,
        ElicitRequestParams.PrimitiveSchemaDefinition? schema,
        TimeSpan deadline,
        string? acceptedWithoutValue,
        CancellationToken ct)
    {
        if (string.IsNullOrEmpty(sessionId))
        {
            return McpPromptResult.Unavailable();
        }

        if (!_sessionServers.TryGetValue(sessionId, out McpSessionChannel channel)
            || channel.Server is null)
        {
            return McpPromptResult.Unavailable();
        }

        // Both a name and a schema are needed for a field; otherwise the request asks for nothing
        // but the action.
        bool hasField = !string.IsNullOrEmpty(field) && schema is not null;

        var request = new ElicitRequestParams
        {
            Message = message,
            RequestedSchema = new ElicitRequestParams.RequestSchema
            {
                Properties = hasField
                    ? new Dictionary<string, ElicitRequestParams.PrimitiveSchemaDefinition>
                    {
                        [field!] = schema!,
                    }
                    : new Dictionary<string, ElicitRequestParams.PrimitiveSchemaDefinition>(),

                // Nothing is required when there is no field to fill in: the
                // answer for that case is the action itself, not a value.
                Required = hasField && acceptedWithoutValue is null
                    ? new List<string> { field! }
                    : new List<string>(),
            },
        };

        // Checked against what the client announced at initialize; a client that did not offer
        // elicitation is never sent the request.
        if (channel.Server.ClientCapabilities?.Elicitation is null)
        {
            // No client to ask. The caller's fallback answer is how the dialog
            // behaves when nobody can answer it anyway.
            return McpPromptResult.Unavailable();
        }

        // One id per attempt, so a withdrawn question names the right request
        // in the client's diagnostics.
        RequestId requestId = new($"dorvitec-ask-{Guid.NewGuid():N}");

        try
        {
            using CancellationTokenSource attemptCts = CancellationTokenSource
                .CreateLinkedTokenSource(ct, channel.SessionEnded);
            attemptCts.CancelAfter(deadline);

            var jsonRpcRequest = new JsonRpcRequest
            {
                Method = "elicitation/create",
                Id = requestId,
                Params = JsonSerializer.SerializeToNode(request, McpJsonUtilities.DefaultOptions),
            };

            JsonRpcResponse response = await channel.Server
                .SendRequestAsync(jsonRpcRequest, attemptCts.Token).ConfigureAwait(false);

            ElicitResult? result = response.Result is { } raw
                ? JsonSerializer.Deserialize<ElicitResult>(raw, McpJsonUtilities.DefaultOptions)
                : null;

            // A client that rejected or cancelled the dialog both count as declined; only an
            // accepted result can carry an answer.
            if (result is null || !result.IsAccepted)
            {
                return McpPromptResult.Declined();
            }

            // A confirmation, or a choice accepted with no field filled in, lands here; only
            // acceptedWithoutValue turns it into an answer.
            if (!hasField
                || result.Content is null
                || !result.Content.TryGetValue(field!, out JsonElement answer))
            {
                // The action itself answers it: a confirmation has no value to
                // bring back.
                if (acceptedWithoutValue is not null)
                {
                    return McpPromptResult.Answered(acceptedWithoutValue);
                }

                _log.Info(
                    $"MCP session {sessionId}: the client accepted a prompt but returned no " +
                    $"'{field}' field.");

                return McpPromptResult.Unavailable();
            }

            // Non-string values come back as their JSON text, for example a number 5 as "5" and a
            // boolean true as "true".
            return McpPromptResult.Answered(
                answer.ValueKind == JsonValueKind.String ? answer.GetString()! : answer.ToString());
        }
        catch (ObjectDisposedException)
        {
            // The client or the host went away while the question was open:
            // same as no answer, without taking the caller down to learn it.
            return McpPromptResult.Unavailable();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested || channel.SessionEnded.IsCancellationRequested)
        {
            // The caller gave up or this client's session ended. A session
            // that ended has nobody left to tell.
            if (!channel.SessionEnded.IsCancellationRequested)
            {
                await SendCancellationAsync(
                    channel, sessionId, requestId,
                    "The question was withdrawn by " + _options.ServerName + ".")
                    .ConfigureAwait(false);
            }

            return McpPromptResult.Unavailable();
        }
        catch (OperationCanceledException)
        {
            // Silence until this question's own deadline: it is withdrawn so
            // the client does not keep showing a dialog nobody waits for.
            _log.Info($"MCP session {sessionId}: nobody answered a prompt within {deadline.TotalSeconds:0} s.");

            await SendCancellationAsync(
                channel, sessionId, requestId,
                "The question expired without an answer.").ConfigureAwait(false);

            return McpPromptResult.Unavailable();
        }
        catch (McpException)
        {
            // A client that does not accept the elicitation request is not an
            // error on this side: the caller's own offer is how it is answered.
            _log.Info(
                $"MCP session {sessionId}: the client did not accept a prompt request. " +
                $"Falling back to whatever the caller offers instead.");

            return McpPromptResult.Unavailable();
        }
        catch (Exception exception)
        {
            _log.Warn($"MCP session {sessionId}: asking the user failed.", exception);
            return McpPromptResult.Unavailable();
        }
    }

    /// <summary>
    /// Tells the client that a standing question is no longer wanted, through
    /// the cancellation notification the specification defines. Best effort:
    /// the client is only told it may stop waiting.
    /// </summary>
    private async Task SendCancellationAsync(
        McpSessionChannel channel,
        string sessionId,
        RequestId requestId,
        string reason)
    {
        try
        {
            // Not linked to the caller's or the session's token: those may already be cancelled,
            // and the notice still gets its own two seconds.
            using var timeout = new CancellationTokenSource(CancellationSendTimeout);

            var notification = new CancelledNotificationParams
            {
                RequestId = requestId,
                Reason = reason,
            };

            await channel.Server.SendNotificationAsync(
                NotificationMethods.CancelledNotification,
                notification,
                McpJsonUtilities.DefaultOptions,
                timeout.Token).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            _log.Info(
                $"MCP session {sessionId}: a standing question could not be called off " +
                $"({exception.GetType().Name}). The client may still show its dialog.");
        }
    }

    /// <summary>
    /// Pings the client of one session at a fixed interval, and ends the
    /// session when it stops answering.
    ///
    /// Without this, a client that hangs holds a session slot until it
    /// disconnects cleanly, which a hanging client never does.
    ///
    /// Sessions that arrived over the network entry are not watched here: the
    /// service watches them instead.
    /// </summary>
    private async Task WatchClientAsync(
        McpServer server,
        string sessionId,
        CancellationTokenSource sessionCts,
        McpServiceOrigin? origin)
    {
        McpLimits limits = _options.Limits;

        if (!limits.KeepAliveEnabled)
        {
            return;
        }

        // Checked once at start; such a session never gets pings from this side.
        if (IsNetworkEntry(origin))
        {
            _log.Info(
                $"MCP session {sessionId} is not watched by keep alive ping: it arrived over " +
                $"entry '{origin!.Entry}', where this side holds no connection that could tell " +
                $"a listening client from a hanging one. The service watches it instead.");

            return;
        }

        CancellationToken ct = sessionCts.Token;

        bool sendFailureReported = false;
        int missed = 0;

        try
        {
            while (!ct.IsCancellationRequested)
            {
                // The delay comes before each ping, and each ping may wait a full interval. With
                // an interval of 30 s and MaxMissedPings of 3, a client that stops answering is
                // closed about 180 s after its last answer.
                await Task.Delay(limits.KeepAlivePingInterval, ct).ConfigureAwait(false);

                PingOutcome outcome = await PingAsync(server, limits.KeepAlivePingInterval, ct).ConfigureAwait(false);

                // A failed send neither counts as a miss nor resets the count, so misses on both
                // sides of it still add up. The note is logged once per session and never again.
                if (outcome == PingOutcome.Failed)
                {
                    // The channel could not carry the request at all, which
                    // says nothing about the client. Dropping a session over
                    // what is usually a local fault would be this server
                    // punishing itself.
                    if (!sendFailureReported)
                    {
                        sendFailureReported = true;

                        _log.Info(
                            $"MCP session {sessionId}: a keep alive ping could not be sent. " +
                            $"The watch keeps trying; this is not counted against the session.");
                    }

                    continue;
                }

                if (outcome == PingOutcome.Answered)
                {
                    if (missed > 0)
                    {
                        _log.Info($"MCP session {sessionId} answered again after {missed} unanswered " +
                                  $"keep alive ping(s).");
                        // Only an answer resets the count, so MaxMissedPings means misses in a
                        // row, with failed sends not breaking the run.
                        missed = 0;
                    }

                    continue;
                }

                missed++;
                _log.Warn(
                    $"MCP session {sessionId} did not answer a keep alive ping within {limits.KeepAlivePingInterval.TotalSeconds:0} s " +
                    $"({missed} of {limits.MaxMissedPings} before it is given up).");

                if (missed < limits.MaxMissedPings)
                {
                    continue;
                }

                _log.Warn(
                    $"MCP session {sessionId} is being closed: {missed} keep alive pings in a row " +
                    $"went unanswered while the connection stayed open. A client in this state " +
                    $"holds a session slot without using it; it can reconnect and pair again with " +
                    $"the same pin.");

                // Cancels only this session's source; RunAsync on it ends, and the host token and
                // other sessions are untouched.
                await sessionCts.CancelAsync().ConfigureAwait(false);
                return;
            }
        }
        catch (OperationCanceledException)
        {
            // The session ended through its own channel; nothing to add.
        }
        catch (Exception exception)
        {
            // The watch is a bonus over the session's own machinery. A
            // session must not end because its guardian faulted.
            _log.Warn($"The keep alive watch of MCP session {sessionId} stopped; the session continues without it.", exception);
        }
    }

    /// <summary>
    /// Whether the client came in on the network entry, as named by the
    /// origin the attach header reported. A session that reports no origin
    /// is not on it and keeps the keep alive watch.
    /// </summary>
    private static bool IsNetworkEntry(McpServiceOrigin? origin) =>
        string.Equals(origin?.Entry, "http", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// <c>ping</c> with a deadline of its own. A cancellation of the caller's
    /// token is the one thing that propagates; a send cancelled only by the
    /// deadline means nothing came back and is reported as no answer.
    /// </summary>
    private static async Task<PingOutcome> PingAsync(McpServer server, TimeSpan deadline, CancellationToken ct)
    {
        using CancellationTokenSource attemptCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        attemptCts.CancelAfter(deadline);

        try
        {
            await server.SendRequestAsync<PingRequestParams, PingResult>(
                RequestMethods.Ping,
                new PingRequestParams(),
                McpJsonUtilities.DefaultOptions,
                cancellationToken: attemptCts.Token).ConfigureAwait(false);

            return PingOutcome.Answered;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // The session or the host is ending, not the client going silent:
            // nothing here got as far as a verdict.
            throw;
        }
        catch (OperationCanceledException)
        {
            return PingOutcome.NoAnswer;
        }
        catch (McpException)
        {
            // A client that rejects the ping is alive; that is the answer.
            return PingOutcome.Answered;
        }
        catch (Exception)
        {
            // The request could not be carried at all. Reported apart from
            // silence, because it says nothing about the client.
            return PingOutcome.Failed;
        }
    }

    /// <summary>
    /// One round of the keep alive watch. Used by
    /// <see cref="WatchClientAsync"/> and nowhere else.
    /// </summary>
    private enum PingOutcome
    {
        Answered,
        NoAnswer,
        Failed,
    }

    /// <summary>
    /// The primer the client receives with its session. <c>null</c> when
    /// there is no provider or its building failed: a session without a
    /// primer is the same as one from before the provider existed.
    /// </summary>
    private string? BuildInstructions(string sessionId)
    {
        if (_options.Instructions is null)
        {
            return null;
        }

        try
        {
            // Built anew for every session, so a provider change is seen by the next client.
            return _options.Instructions();
        }
        catch (Exception exception)
        {
            _log.Warn(
                $"The primer could not be built for MCP session {sessionId}; the session starts without one.",
                exception);

            return null;
        }
    }

    private void NotifySessionClosed(string sessionId)
    {
        if (_options.SessionClosed is null)
        {
            return;
        }

        try
        {
            _options.SessionClosed(sessionId);
        }
        catch (Exception exception)
        {
            // Cleanup of one session's residue must not mask the closure or
            // disturb the others.
            _log.Warn($"The session closed callback failed for MCP session {sessionId}.", exception);
        }
    }

    private async Task SafeDisposeAsync(IMcpTransportSession session)
    {
        try
        {
            await session.DisposeAsync().ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            _log.Warn($"Disposing MCP session {session.SessionId} failed.", exception);
        }
    }

    private static string Describe(IMcpTransportSession session) =>
        $"{session.ClientProcessName ?? "unknown"}({session.ClientProcessId})";

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
        {
            return;
        }

        // Set before stopping, so a later Start throws ObjectDisposedException and a second
        // dispose returns at once.
        _disposed = true;
        await StopAsync().ConfigureAwait(false);
    }
}
