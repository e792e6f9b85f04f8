/*
 * Drives McpServiceRegistrar against a named pipe server the test owns, speaking the
 * newline-terminated JSON frames by hand. The registrar connects and sends a register frame, then
 * counts as registered once the test replies with ok and an instance id. After that the test
 * announces sessions, raises a selection and answers select frames, checking both the frames on
 * the wire and the registrar's events and results. Disconnecting the pipe at the end must clear
 * the registration. Every wait is capped by Bound, so a missing frame fails the test instead of
 * hanging it.
 */
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using dorvitec.SylaNo.Service;

namespace dorvitec.SylaNo.Tests;

/// <summary>The test plays the service on a named pipe of its own.</summary>
public class ServiceRegistrarTests
{
    /// <summary>
    /// Ten-second cap on each pipe read, event wait and poll loop.
    /// </summary>
    private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Reads one frame with the same line reader the registrar's side uses; a null line, meaning
    /// the pipe ended, fails the NotNull assertion.
    /// </summary>
    private static async Task<JsonElement> ReadFrameAsync(Stream pipe)
    {
        string? line = await McpServiceFrameIo.ReadLineAsync(pipe, CancellationToken.None).WaitAsync(Bound);
        Assert.NotNull(line);
        return JsonDocument.Parse(line).RootElement;
    }

    /// <summary>
    /// A frame is UTF-8 JSON followed by a newline; the flush pushes it to the registrar straight
    /// away.
    /// </summary>
    private static async Task WriteAsync(Stream pipe, string json)
    {
        await pipe.WriteAsync(Encoding.UTF8.GetBytes(json + "\n"));
        await pipe.FlushAsync();
    }

    /// <summary>
    /// Polls every 20 ms for state the registrar changes on its own reader. When Bound runs out,
    /// Task.Delay throws cancellation and the test fails.
    /// </summary>
    private static async Task WaitUntil(Func<bool> condition)
    {
        using var cts = new CancellationTokenSource(Bound);
        while (!condition())
        {
            await Task.Delay(20, cts.Token);
        }
    }

    [Fact]
    public async Task Registers_TakesAnnouncedSessions_AndAnswersSelections()
    {
        // A random name per run keeps parallel runs from meeting on the same pipe; only the first
        // 12 hex characters of the GUID are used.
        string pipeName = "sylano-test-" + Guid.NewGuid().ToString("N")[..12];
        // One server instance, byte mode, limited to the current user; the asynchronous option
        // allows the connection wait to be bounded.
        await using var service = new NamedPipeServerStream(
            pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);

        await using var registrar = new McpServiceRegistrar(new McpServiceRegistrarOptions
        {
            ServerName = "oax",
            ChannelPipeName = "oax-channel",
            ServicePipeName = pipeName,
            Title = "Project A",
        }, new ListLog());
        // Start connects in the background, so the test waits for the pipe to accept before
        // reading.
        registrar.Start();
        await service.WaitForConnectionAsync().WaitAsync(Bound);

        // The register frame carries the server name, the title, the channel as "pipe:" plus the
        // channel pipe name, a limits object with maxSessions 4, and a token that later session
        // announcements must repeat.
        JsonElement register = await ReadFrameAsync(service);
        Assert.Equal("register", register.GetProperty("op").GetString());
        Assert.Equal("oax", register.GetProperty("server").GetString());
        Assert.Equal("Project A", register.GetProperty("title").GetString());
        Assert.Equal("pipe:oax-channel", register.GetProperty("attach").GetProperty("channel").GetString());
        Assert.Equal(4, register.GetProperty("limits").GetProperty("maxSessions").GetInt32());
        string token = register.GetProperty("token").GetString()!;

        // The reply carries no op field. IsRegistered flips on the registrar's reader, hence the
        // poll instead of a direct check.
        await WriteAsync(service, "{\"ok\":true,\"instanceId\":\"svc7\"}");
        await WaitUntil(() => registrar.IsRegistered);
        Assert.Equal("svc7", registrar.InstanceId);

        // Session announcements: the right token is recorded, a wrong one refused.
        await WriteAsync(service, $"{{\"op\":\"session-open\",\"sessionId\":\"s1\",\"token\":\"{token}\",\"origin\":{{\"entry\":\"pipe\",\"client\":\"agent\"}}}}");
        // A session-open with the register token is answered ok:true; the same frame with any
        // other token is answered with code notTrusted and is not recorded.
        Assert.True((await ReadFrameAsync(service)).GetProperty("ok").GetBoolean());
        await WriteAsync(service, "{\"op\":\"session-open\",\"sessionId\":\"s2\",\"token\":\"forged\"}");
        Assert.Equal("notTrusted", (await ReadFrameAsync(service)).GetProperty("code").GetString());

        // TryClaim hands out a recorded session once: the first claim returns its origin, with
        // client "agent"; a second claim returns null, and so does the refused s2.
        Assert.Equal("agent", registrar.TryClaim("s1", token)?.Client);
        Assert.Null(registrar.TryClaim("s1", token));
        Assert.Null(registrar.TryClaim("s2", token));

        // A selection: wanted, answered by activation, then done.
        var wanted = new TaskCompletionSource<McpSelectionRequestedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        var ended = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        registrar.SelectionRequested += (_, e) => wanted.TrySetResult(e);
        registrar.SelectionEnded += (_, e) => ended.TrySetResult(e.RequestId);

        await WriteAsync(service, "{\"op\":\"select-wanted\",\"requestId\":\"r1\",\"expiresInSeconds\":30}");
        McpSelectionRequestedEventArgs request = await wanted.Task.WaitAsync(Bound);
        Assert.Equal(30, request.ExpiresInSeconds);

        // Activation writes a select frame with the request id and completes only when the service
        // replies for that id; ok:true maps to Activated.
        Task<McpSelectionOutcome> activation = registrar.ActivateAsTargetAsync(request.RequestId);
        JsonElement select = await ReadFrameAsync(service);
        Assert.Equal("select", select.GetProperty("op").GetString());
        Assert.Equal("r1", select.GetProperty("requestId").GetString());
        await WriteAsync(service, "{\"ok\":true,\"requestId\":\"r1\"}");
        Assert.Equal(McpSelectionOutcome.Activated, await activation.WaitAsync(Bound));

        // r2 was never announced, yet a select frame is still written, read here and discarded; an
        // ok:false reply with code tooLate maps to TooLate.
        Task<McpSelectionOutcome> late = registrar.ActivateAsTargetAsync("r2");
        await ReadFrameAsync(service);
        await WriteAsync(service, "{\"ok\":false,\"code\":\"tooLate\",\"requestId\":\"r2\"}");
        Assert.Equal(McpSelectionOutcome.TooLate, await late.WaitAsync(Bound));

        // A select-done frame raises SelectionEnded carrying the request id.
        await WriteAsync(service, "{\"op\":\"select-done\",\"requestId\":\"r1\"}");
        Assert.Equal("r1", await ended.Task.WaitAsync(Bound));

        // The service goes away: the registration and its announcements are gone.
        service.Disconnect();
        // Both the flag and the instance id must clear; after that, an activation returns Failed.
        await WaitUntil(() => !registrar.IsRegistered && registrar.InstanceId is null);
        Assert.Equal(McpSelectionOutcome.Failed, await registrar.ActivateAsTargetAsync("r3"));
    }
}
