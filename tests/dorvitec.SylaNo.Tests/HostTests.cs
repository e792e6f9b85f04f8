/*
 * Integration tests that start a McpServerHost through RunningHost and talk to it with the SDK's
 * McpClient or a raw TCP socket. Each test builds a ToolList of handlers, optionally tightens
 * McpLimits.Strict, and checks both what the client receives and what the host logs. The cases
 * cover audit lines with masked arguments, time-outs a handler can pause, elicitation prompts and
 * keep-alive pings. They also cover session and size limits, and attach frames from announced
 * service sessions. Every wait is capped by Bound, so a hang fails the test.
 */
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using dorvitec.SylaNo.Hosting;
using dorvitec.SylaNo.Service;
using dorvitec.SylaNo.Tools;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

namespace dorvitec.SylaNo.Tests;

/// <summary>A real MCP client of the SDK talks to the host over 127.0.0.1.</summary>
public class HostTests
{
    private static readonly TimeSpan Bound = RunningHost.Bound;

    /// <summary>
    /// Wraps a plain success into the task shape tool handlers return.
    /// </summary>
    private static Task<McpToolResult> Ok(string text) => Task.FromResult(McpToolResult.Ok(text));

    [Fact]
    public async Task Client_ListsAndCallsTools_RefusalsAndFailuresComeBackAsErrors()
    {
        // The third Add argument names pin, and the audit check below expects that argument
        // masked. echo returns its text and the length of its CorrelationId, expected to be 8.
        var tools = new ToolList()
            .Add("echo", (call, _) => Ok("echo:" + call.Arguments["text"].GetString() + ":" + call.CorrelationId.Length), "pin")
            .Add("refuse", (_, _) => Task.FromResult(McpToolResult.Refused("{\"error\":\"notAllowed\"}", "notAllowed")))
            .Add("fail", (_, _) => Task.FromResult(McpToolResult.Error("{\"error\":\"invalidArgument\"}", "invalidArgument")))
            .Add("throws", (_, _) => throw new InvalidOperationException("boom"));
        await using var running = new RunningHost(tools);
        await using McpClient client = await running.ConnectAsync();

        // Names are sorted before comparing because list order is not asserted.
        IList<McpClientTool> listed = await client.ListToolsAsync().AsTask().WaitAsync(Bound);
        Assert.Equal(["echo", "fail", "refuse", "throws"], listed.Select(t => t.Name).Order());
        Assert.Equal(1, running.Host.DescribeSessions().OpenSessions);

        CallToolResult echo = await client.CallToolAsync("echo", new Dictionary<string, object?> { ["text"] = "hi", ["pin"] = "98765" }).AsTask().WaitAsync(Bound);
        // IsError may be null on success, so the test asserts it is not true rather than that it
        // is false.
        Assert.NotEqual(true, echo.IsError);
        Assert.Equal("echo:hi:8", RunningHost.TextOf(echo));

        CallToolResult refused = await client.CallToolAsync("refuse").AsTask().WaitAsync(Bound);
        CallToolResult failed = await client.CallToolAsync("fail").AsTask().WaitAsync(Bound);
        // A handler exception reaches the client as an error result carrying toolFailed, not as a
        // protocol failure.
        CallToolResult thrown = await client.CallToolAsync("throws").AsTask().WaitAsync(Bound);
        Assert.True(refused.IsError);
        Assert.Contains("notAllowed", RunningHost.TextOf(refused));
        Assert.True(failed.IsError);
        Assert.Contains("invalidArgument", RunningHost.TextOf(failed));
        Assert.True(thrown.IsError);
        Assert.Contains("toolFailed", RunningHost.TextOf(thrown));

        // Every call leaves an audit line; the secret argument is masked.
        string[] audit = running.Log.Lines.Where(l => l.StartsWith("AUDIT")).ToArray();
        // Four tool calls give four audit lines; listing the tools adds none.
        Assert.Equal(4, audit.Length);
        // The pin value 98765 must appear only as "***".
        Assert.Contains(audit, l => l.Contains("'echo' [Test]: Ok") && l.Contains("\"***\"") && !l.Contains("98765"));
        Assert.Contains(audit, l => l.Contains("'refuse' [Test]: Refused (notAllowed)"));
    }

    [Fact]
    public async Task CallOverTheLimit_TimesOut_ButPausedWaitingDoesNot()
    {
        // Pings are off, so only the 300 ms call time-out acts on these calls.
        var limits = McpLimits.Strict with { CallTimeout = TimeSpan.FromMilliseconds(300), KeepAlivePingInterval = TimeSpan.Zero };
        var tools = new ToolList()
            .Add("slow", async (_, ct) => { await Task.Delay(Timeout.Infinite, ct); return McpToolResult.Ok("never"); })
            .Add("patient", async (call, ct) =>
            {
                // The 700 ms delay inside the pause exceeds the 300 ms limit, yet the call must
                // succeed because paused time is not held against it.
                using (call.PauseTimeout!())
                {
                    await Task.Delay(700, ct);
                }

                return McpToolResult.Ok("answered");
            })
            .Add("stuck", async (_, _) => { await Task.Delay(600); return McpToolResult.Ok("late"); });
        await using var running = new RunningHost(tools, limits);
        await using McpClient client = await running.ConnectAsync();

        // slow honours its token, so it is cancelled and reported as a timeout.
        CallToolResult slow = await client.CallToolAsync("slow").AsTask().WaitAsync(Bound);
        Assert.True(slow.IsError);
        Assert.Contains("timeout", RunningHost.TextOf(slow));

        CallToolResult patient = await client.CallToolAsync("patient").AsTask().WaitAsync(Bound);
        Assert.NotEqual(true, patient.IsError);
        Assert.Equal("answered", RunningHost.TextOf(patient));

        // A handler that ignores its token times out too, and keeps the slot until it has ended.
        CallToolResult stuck = await client.CallToolAsync("stuck").AsTask().WaitAsync(Bound);
        Assert.Contains("timeout", RunningHost.TextOf(stuck));
        // A later call on the same host still answers once stuck has ended.
        CallToolResult after = await client.CallToolAsync("patient").AsTask().WaitAsync(Bound);
        Assert.Equal("answered", RunningHost.TextOf(after));
    }

    [Fact]
    public async Task Host_AsksTheClientByElicitation_AndWithoutElicitationItIsUnavailable()
    {
        // The handler captures this variable before the host exists; it is filled in once
        // RunningHost has started.
        McpServerHost? host = null;
        var tools = new ToolList().Add("ask", async (call, ct) =>
        {
            McpPromptResult confirm = await host!.AskForConfirmationAsync(call.SessionId, new McpConfirmationPrompt { Message = "Run it?" }, ct);
            McpPromptResult text = await host.AskForTextAsync(call.SessionId, new McpTextPrompt { Message = "Pin?", MaxLength = 5 }, ct);
            McpPromptResult choice = await host.AskForChoiceAsync(call.SessionId, new McpChoicePrompt
            {
                Message = "Which?",
                Options = [new McpChoiceOption("a"), new McpChoiceOption("b")],
            }, ct);
            // Outcome and value of each prompt go into one string, so one assertion covers all
            // three.
            return McpToolResult.Ok($"{confirm.Outcome}:{confirm.Value}|{text.Outcome}:{text.Value}|{choice.Outcome}:{choice.Value}");
        });
        await using var running = new RunningHost(tools);
        host = running.Host;

        var asked = new List<string>();
        var handlers = new McpClientHandlers
        {
            ElicitationHandler = (request, _) =>
            {
                // The stub client accepts every prompt, answering b for a single-select enum field
                // and 12345 for any other field.
                asked.Add(request!.Message);
                var content = new Dictionary<string, JsonElement>();
                foreach (var (name, schema) in request.RequestedSchema!.Properties)
                {
                    content[name] = JsonSerializer.SerializeToElement(
                        schema is ElicitRequestParams.UntitledSingleSelectEnumSchema ? "b" : "12345");
                }

                return ValueTask.FromResult(new ElicitResult { Action = "accept", Content = content });
            },
        };

        await using (McpClient asking = await running.ConnectAsync(handlers))
        {
            CallToolResult answered = await asking.CallToolAsync("ask").AsTask().WaitAsync(Bound);
            // The confirmation comes back as confirmed, the text as 12345, which fits MaxLength 5,
            // and the choice as b.
            Assert.Equal("Answered:confirmed|Answered:12345|Answered:b", RunningHost.TextOf(answered));
            Assert.Equal(["Run it?", "Pin?", "Which?"], asked);
        }

        await using McpClient plain = await running.ConnectAsync();
        CallToolResult unavailable = await plain.CallToolAsync("ask").AsTask().WaitAsync(Bound);
        // A client without an elicitation handler gets Unavailable with an empty value for each
        // prompt, not an error.
        Assert.Equal("Unavailable:|Unavailable:|Unavailable:", RunningHost.TextOf(unavailable));
    }

    [Fact]
    public async Task KeepAlive_SessionLimit_AndStopEndsAllSessions()
    {
        // One session allowed, a ping every 250 ms, and a session ended after 3 missed pings.
        var limits = McpLimits.Strict with
        {
            MaxSessions = 1,
            KeepAlivePingInterval = TimeSpan.FromMilliseconds(250),
            MaxMissedPings = 3,
        };
        var closed = new List<string>();
        await using var running = new RunningHost(new ToolList().Add("echo", (_, _) => Ok("up")), limits, id => { lock (closed) closed.Add(id); });
        await using McpClient client = await running.ConnectAsync();

        // The SDK client answers the pings, so its session outlives several rounds.
        await Task.Delay(1000);
        // 1000 ms spans four ping rounds; the echo proves the session is still open.
        Assert.Equal("up", RunningHost.TextOf(await client.CallToolAsync("echo").AsTask().WaitAsync(Bound)));
        Assert.DoesNotContain(running.Log.Lines, l => l.Contains("did not answer a keep alive ping"));

        // A second connection is over the limit and is closed at once.
        using (TcpClient second = await running.ConnectRawAsync())
        {
            // A read of 0 bytes means the host closed the second connection without sending
            // anything.
            Assert.Equal(0, await second.GetStream().ReadAsync(new byte[16]).AsTask().WaitAsync(Bound));
        }

        // Stopping the host completes the client; the close callback fires only for the one
        // admitted session, not for the rejected connection.
        await running.Host.StopAsync();
        await client.Completion.WaitAsync(Bound);
        // The session count drops asynchronously, so it is polled.
        await WaitUntil(() => running.Host.ActiveSessionCount == 0);
        lock (closed)
        {
            Assert.Single(closed);
        }
    }

    [Fact]
    public async Task ClientThatStopsAnsweringPings_IsClosed()
    {
        // Pings every 150 ms with at most 2 misses, so a silent client is closed after a few
        // hundred milliseconds.
        var limits = McpLimits.Strict with { KeepAlivePingInterval = TimeSpan.FromMilliseconds(150), MaxMissedPings = 2 };
        await using var running = new RunningHost(new ToolList(), limits);
        using TcpClient raw = await running.ConnectRawAsync();
        NetworkStream stream = raw.GetStream();
        // The initialize exchange is written as literal JSON-RPC lines, so the session starts but
        // no ping is ever answered.
        await stream.WriteAsync(Encoding.UTF8.GetBytes(
            "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"initialize\",\"params\":{\"protocolVersion\":\"2025-06-18\",\"capabilities\":{},\"clientInfo\":{\"name\":\"raw\",\"version\":\"1\"}}}\n" +
            "{\"jsonrpc\":\"2.0\",\"method\":\"notifications/initialized\"}\n"));

        // Read everything the server sends, pings included, and answer nothing until it hangs up.
        var reader = new StreamReader(stream);
        using var cts = new CancellationTokenSource(Bound);
        // The loop ends when the host closes the stream, or throws once Bound passes.
        while (await reader.ReadLineAsync(cts.Token) is not null)
        {
        }

        Assert.Contains(running.Log.Lines, l => l.Contains("keep alive pings in a row"));
    }

    [Fact]
    public async Task AnswerOverMaxResponseBytes_IsAnError_AndRequestOverMaxRequestBytes_EndsTheSession()
    {
        // Requests over 1024 bytes end the session, responses over 2048 bytes become errors, and
        // pings are off.
        var limits = McpLimits.Strict with { MaxRequestBytes = 1024, MaxResponseBytes = 2048, KeepAlivePingInterval = TimeSpan.Zero };
        var tools = new ToolList()
            .Add("echo", (call, _) => Ok(call.Arguments["text"].GetString()!))
            .Add("big", (_, _) => Ok(new string('b', 4096)));
        await using var running = new RunningHost(tools, limits);
        await using McpClient client = await running.ConnectAsync();

        // The 4096-character reply exceeds 2048 bytes and comes back as a responseTooLarge error
        // while the session stays open.
        CallToolResult big = await client.CallToolAsync("big").AsTask().WaitAsync(Bound);
        Assert.True(big.IsError);
        Assert.Contains("responseTooLarge", RunningHost.TextOf(big));

        // 600 characters fit under both limits, so the echo round-trips.
        string small = new('s', 600);
        Assert.Equal(small, RunningHost.TextOf(await client.CallToolAsync("echo", new Dictionary<string, object?> { ["text"] = small }).AsTask().WaitAsync(Bound)));

        // A 2000-character argument puts the request over 1024 bytes; the host ends the session,
        // so the call fails and the client completes.
        await Assert.ThrowsAnyAsync<Exception>(() =>
            client.CallToolAsync("echo", new Dictionary<string, object?> { ["text"] = new string('L', 2000) }).AsTask().WaitAsync(Bound));
        await client.Completion.WaitAsync(Bound);
        await WaitUntil(() => running.Log.Lines.Any(l => l.Contains("longer than 1024 bytes")));
        // The oversized request's content never reaches an audit line.
        Assert.DoesNotContain(running.Log.Lines, l => l.Contains("'echo'") && l.Contains("LLLL"));
    }

    [Fact]
    public async Task WithAnAttachSource_DirectClientsAreReplayed_AndServiceSessionsEndApart()
    {
        // Announcing relay-1 with token tok lets the host accept one attach frame for it; other
        // connections are treated as direct clients.
        var announced = new McpAnnouncedSessions("tok");
        announced.Announce("relay-1", new McpServiceOrigin { Entry = "pipe" });
        await using var running = new RunningHost(new ToolList().Add("echo", (_, _) => Ok("up")), attachSource: announced);

        await using McpClient direct = await running.ConnectAsync();
        // The relayed client sends the attach frame as its first line, ahead of its MCP traffic.
        await using McpClient relayed = await running.ConnectAsync(firstLine: "{\"op\":\"attach\",\"sessionId\":\"relay-1\",\"token\":\"tok\"}");
        Assert.Equal("up", RunningHost.TextOf(await direct.CallToolAsync("echo").AsTask().WaitAsync(Bound)));
        Assert.Equal("up", RunningHost.TextOf(await relayed.CallToolAsync("echo").AsTask().WaitAsync(Bound)));
        Assert.Equal(new McpSessionSummary(2, 1, 4), running.Host.DescribeSessions());

        // The same session cannot be attached twice.
        await Assert.ThrowsAnyAsync<Exception>(() =>
            running.ConnectAsync(firstLine: "{\"op\":\"attach\",\"sessionId\":\"relay-1\",\"token\":\"tok\"}").WaitAsync(Bound));

        // Only the relayed session is ended, as the return value of 1 shows; the direct client
        // keeps working.
        Assert.Equal(1, await running.Host.EndServiceSessionsAsync());
        await relayed.Completion.WaitAsync(Bound);
        Assert.Equal("up", RunningHost.TextOf(await direct.CallToolAsync("echo").AsTask().WaitAsync(Bound)));
    }

    /// <summary>
    /// Polls every 20 ms until the condition holds, and throws a cancellation if Bound passes
    /// first.
    /// </summary>
    private static async Task WaitUntil(Func<bool> condition)
    {
        using var cts = new CancellationTokenSource(Bound);
        while (!condition())
        {
            await Task.Delay(20, cts.Token);
        }
    }
}
