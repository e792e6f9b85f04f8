/*
 * Tests of McpCallGate, which admits tool calls one at a time. EnterAsync returns a lease that is
 * disposed when the call ends. It rejects with McpCallRejectedException when a session exceeds its
 * per-minute quota or when the queue is full. HoldForUserChoice refuses queued and new calls until
 * its own lease is disposed. Gate builds a gate from the strict limits with the quota and queue
 * length overridden.
 */
using dorvitec.SylaNo.Hosting;

namespace dorvitec.SylaNo.Tests;

public class CallGateTests
{
    /// <summary>
    /// Caps each single wait, so a hung gate fails the test instead of blocking it.
    /// </summary>
    private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

    private static McpCallGate Gate(int perMinute = 60, int queued = 8) =>
        new(McpLimits.Strict with { MaxCallsPerMinute = perMinute, MaxQueuedCalls = queued }, "Test");

    [Fact]
    public async Task RateLimit_CountsPerSession_AndForgetSessionStartsAfresh()
    {
        // With a quota of 2, the third call from session a is rejected, while session b keeps its
        // own count.
        McpCallGate gate = Gate(perMinute: 2);

        (await gate.EnterAsync("a", CancellationToken.None)).Dispose();
        (await gate.EnterAsync("a", CancellationToken.None)).Dispose();
        var rejected = await Assert.ThrowsAsync<McpCallRejectedException>(() => gate.EnterAsync("a", CancellationToken.None));
        Assert.Contains("Rate limit", rejected.Message);

        (await gate.EnterAsync("b", CancellationToken.None)).Dispose();
        // Forgetting session a clears its count, so a fourth call for a is admitted.
        gate.ForgetSession("a");
        (await gate.EnterAsync("a", CancellationToken.None)).Dispose();
    }

    [Fact]
    public async Task OneCallAtATime_QueueIsBounded_AndLeaseReleasesOnce()
    {
        // With queued at 2, the running call and one waiter fill the gate, so a third caller is
        // turned away as busy.
        McpCallGate gate = Gate(queued: 2);

        IDisposable running = await gate.EnterAsync("a", CancellationToken.None);
        Task<IDisposable> waiting = gate.EnterAsync("b", CancellationToken.None);
        Assert.False(waiting.IsCompleted);

        var busy = await Assert.ThrowsAsync<McpCallRejectedException>(() => gate.EnterAsync("c", CancellationToken.None));
        Assert.Contains("busy", busy.Message);

        running.Dispose();
        running.Dispose(); // a second release must not open a second slot
        IDisposable next = await waiting.WaitAsync(Bound);

        // Once b runs, c must wait for it; the 50 ms delay gives a wrongly opened second slot time
        // to admit c.
        Task<IDisposable> third = gate.EnterAsync("c", CancellationToken.None);
        await Task.Delay(50);
        Assert.False(third.IsCompleted);
        next.Dispose();
        (await third.WaitAsync(Bound)).Dispose();
    }

    [Fact]
    public async Task HoldForUserChoice_RefusesQueuedAndNewCalls_UntilReleased()
    {
        McpCallGate gate = Gate();

        IDisposable running = await gate.EnterAsync("a", CancellationToken.None);
        Task<IDisposable> queued = gate.EnterAsync("b", CancellationToken.None);

        IDisposable hold = gate.HoldForUserChoice();
        // The hold rejects the call already waiting, with a message naming the gate, here Test.
        var cancelled = await Assert.ThrowsAsync<McpCallRejectedException>(() => queued.WaitAsync(Bound));
        Assert.Contains("Test", cancelled.Message);
        await Assert.ThrowsAsync<McpCallRejectedException>(() => gate.EnterAsync("c", CancellationToken.None));

        // Both the hold and the running call must end before c can enter.
        hold.Dispose();
        running.Dispose();
        (await gate.EnterAsync("c", CancellationToken.None).WaitAsync(Bound)).Dispose();
    }

    [Fact]
    public async Task CallerCancellation_GivesTheQueuePlaceBack()
    {
        McpCallGate gate = Gate(queued: 2);
        IDisposable running = await gate.EnterAsync("a", CancellationToken.None);

        using var cts = new CancellationTokenSource();
        Task<IDisposable> waiting = gate.EnterAsync("b", cts.Token);
        // Cancelling the waiter's token ends its task with an OperationCanceledException, not a
        // rejection.
        cts.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => waiting.WaitAsync(Bound));

        // The place is free again: one more may wait.
        Task<IDisposable> another = gate.EnterAsync("c", CancellationToken.None);
        running.Dispose();
        (await another.WaitAsync(Bound)).Dispose();
    }
}
