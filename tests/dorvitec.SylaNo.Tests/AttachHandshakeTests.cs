/*
 * Tests of McpAttachHandshake.ReadAsync, which reads the first line of a connection and tells a
 * direct client from an attach frame. A direct client gets an Input stream that replays everything
 * read so far. An attach frame naming an announced session with the right token gets that
 * session's origin, and the rest of the stream. Other frames are refused, as are a session claimed
 * again, a wrong token, a missing session source and an overlong line.
 */
using System.Text;
using dorvitec.SylaNo.Hosting;
using dorvitec.SylaNo.Service;

namespace dorvitec.SylaNo.Tests;

public class AttachHandshakeTests
{
    private static MemoryStream Lines(string text) => new(Encoding.UTF8.GetBytes(text));

    [Fact]
    public async Task JsonRpcFirstLine_IsDirectClient_AndItsBytesAreReplayed()
    {
        // The first line is JSON-RPC; an extra op member does not turn it into an attach frame.
        const string text = "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"initialize\",\"op\":\"x\"}\n{\"jsonrpc\":\"2.0\",\"method\":\"n\"}\n";
        // No session is announced; a direct client needs none.
        var source = new McpAnnouncedSessions("token");

        McpAttachResult result = await McpAttachHandshake.ReadAsync(Lines(text), source, CancellationToken.None);

        Assert.False(result.IsRefused);
        Assert.Null(result.Origin);
        Assert.Equal(text, await new StreamReader(result.Input).ReadToEndAsync());
    }

    [Fact]
    public async Task AttachFrame_IsClaimedOnce_AndWrongTokenOrUnannouncedIsRefused()
    {
        var source = new McpAnnouncedSessions("secret");
        source.Announce("s1", new McpServiceOrigin { Entry = "pipe", Client = "agent" });
        // s2 has a null origin, which a later claim must still accept.
        source.Announce("s2", null);

        var stream = Lines("{\"op\":\"attach\",\"sessionId\":\"s1\",\"token\":\"secret\"}\n{\"jsonrpc\":\"2.0\"}\n");
        McpAttachResult first = await McpAttachHandshake.ReadAsync(stream, source, CancellationToken.None);
        Assert.False(first.IsRefused);
        Assert.Equal("pipe", first.Origin!.Entry);
        // The frame reader stops at the newline: the protocol that follows is left in the stream.
        Assert.Equal("{\"jsonrpc\":\"2.0\"}\n", await new StreamReader(first.Input).ReadToEndAsync());

        // s1 was claimed above, so attaching it again is refused.
        McpAttachResult again = await McpAttachHandshake.ReadAsync(
            Lines("{\"op\":\"attach\",\"sessionId\":\"s1\",\"token\":\"secret\"}\n"), source, CancellationToken.None);
        McpAttachResult wrongToken = await McpAttachHandshake.ReadAsync(
            Lines("{\"op\":\"attach\",\"sessionId\":\"s2\",\"token\":\"guess\"}\n"), source, CancellationToken.None);
        McpAttachResult notAttach = await McpAttachHandshake.ReadAsync(
            Lines("{\"op\":\"register\"}\n"), source, CancellationToken.None);
        McpAttachResult noSource = await McpAttachHandshake.ReadAsync(
            Lines("{\"op\":\"attach\",\"sessionId\":\"s2\",\"token\":\"secret\"}\n"), null, CancellationToken.None);

        Assert.True(again.IsRefused);
        Assert.True(wrongToken.IsRefused);
        Assert.True(notAttach.IsRefused);
        Assert.True(noSource.IsRefused);

        // s2 survived the wrong token and is still claimable, with an empty origin.
        Assert.NotNull(source.TryClaim("s2", "secret"));
    }

    [Fact]
    public async Task OverlongFirstLine_IsRefused_AndEndedStream_IsDirect()
    {
        // One byte over MaxLineBytes is enough to refuse, even with no session source.
        var longLine = Lines(new string('x', McpServiceFrameIo.MaxLineBytes + 1) + "\n");
        McpAttachResult refused = await McpAttachHandshake.ReadAsync(longLine, null, CancellationToken.None);
        Assert.True(refused.IsRefused);

        // An empty stream has no first line and is passed on as a direct client, not refused.
        McpAttachResult empty = await McpAttachHandshake.ReadAsync(Lines(""), null, CancellationToken.None);
        Assert.False(empty.IsRefused);
    }
}
