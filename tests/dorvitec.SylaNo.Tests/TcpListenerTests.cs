/*
 * Exercises McpTcpListener on loopback. Bound to port 0, it gets a free port and accepts a session
 * whose stream carries the client's bytes; on Linux it also names the client process. After
 * disposal, a pending accept returns null. A second listener on a port already in use fails in
 * Start.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using dorvitec.SylaNo.Transport;

namespace dorvitec.SylaNo.Tests;

public class TcpListenerTests
{
    private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Accepts_OnLoopback_NamesTheClientProcess_AndEndsWithNull()
    {
        await using var listener = new McpTcpListener(0);
        Assert.NotEqual(0, listener.Port);
        Assert.Equal($"127.0.0.1:{listener.Port}", listener.Endpoint);
        listener.Start();

        using var client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, listener.Port).WaitAsync(Bound);
        await using (IMcpTransportSession session = (await listener.AcceptAsync(CancellationToken.None).WaitAsync(Bound))!)
        {
            Assert.False(string.IsNullOrEmpty(session.SessionId));
            // The client process is checked only on Linux; the client is this test process, so its
            // id and name must match.
            if (OperatingSystem.IsLinux())
            {
                using Process self = Process.GetCurrentProcess();
                Assert.Equal(self.Id, session.ClientProcessId);
                Assert.Equal(self.ProcessName, session.ClientProcessName);
            }

            // The three bytes written by the client must arrive unchanged on the session stream.
            await client.GetStream().WriteAsync("hi\n"u8.ToArray());
            byte[] buffer = new byte[3];
            await session.Stream.ReadExactlyAsync(buffer).AsTask().WaitAsync(Bound);
            Assert.Equal("hi\n"u8.ToArray(), buffer);
        }

        // The accept starts before disposal, and disposal must end it with null rather than an
        // exception.
        Task<IMcpTransportSession?> waiting = listener.AcceptAsync(CancellationToken.None);
        await listener.DisposeAsync();
        Assert.Null(await waiting.WaitAsync(Bound));
    }

    [Fact]
    public async Task Start_ThrowsOnABusyPort()
    {
        await using var first = new McpTcpListener(0);
        first.Start();
        await using var second = new McpTcpListener(first.Port);
        // The constructor takes a busy port without complaint; binding happens in Start, which
        // throws SocketException.
        Assert.Throws<SocketException>(second.Start);
    }
}
