using System.Collections.Concurrent;

namespace dorvitec.SylaNo.Hosting;

/// <summary>
/// The request that could not be served within the limits.
/// The message is readable by the client's agent.
/// </summary>
public sealed class McpCallRejectedException : Exception
{
    public McpCallRejectedException( string reason ) : base( reason )
    {
    }
}

/// <summary>
/// Admission control in front of the execution.
///
/// <para>
/// A burst of calls must not queue up without bound, and a single client must
/// not be able to monopolize the instance. The gate therefore combines three
/// limits: a call rate per minute and session, a bounded queue before
/// execution, and the instance-wide execution lock itself (one call at a time).
/// </para>
/// </summary>
internal sealed class McpCallGate
{
    private readonly SemaphoreSlim _executionLock = new( 1, 1 );
    private readonly ConcurrentDictionary<string, RateWindow> _rateWindows = new();
    private readonly ConcurrentDictionary<CancellationTokenSource, byte> _waiting = new();
    private readonly string _userChoicePending;
    private readonly McpLimits _limits;
    private int _queued;
    private int _userChoices;

    public McpCallGate( McpLimits limits, string serverName )
    {
        _limits = limits;
        _userChoicePending = $"The user is being asked to decide about an operation in {serverName}. " +
                             "Nothing else is served until they have answered. Repeat this call afterwards.";
    }

    /// <summary>True while a user choice holds the gate. See HoldForUserChoice.</summary>
    private bool HeldForUserChoice => Volatile.Read( in _userChoices ) > 0;

    /// <summary>
    /// Waits for the execution slot. Rate and queue limits are checked first;
    /// the returned lease releases the slot exactly once.
    /// </summary>
    public async Task<IDisposable> EnterAsync( string sessionId, CancellationToken ct )
    {
        RateWindow window = _rateWindows.GetOrAdd( sessionId, _ => new RateWindow( _limits.MaxCallsPerMinute ) );
        // The rate check runs first, so calls later rejected as held or busy still use up the
        // session's budget.
        if( !window.TryRegisterCall() )
        {
            throw new McpCallRejectedException(
                $"Rate limit exceeded ({_limits.MaxCallsPerMinute} calls/minute)." );
        }

        if( HeldForUserChoice )
        {
            // Better than a generic throttling refusal: the reason is a
            // decision already in front of the user. Retrying the same call
            // will be served as soon as the user has answered.
            throw new McpCallRejectedException( _userChoicePending );
        }

        // Increment first, compare, then undo on overflow to reserve a place without a lock.
        // _queued counts the running call too, since Release decrements it. With MaxQueuedCalls 8
        // that means one running and seven waiting.
        int queued = Interlocked.Increment( ref _queued );
        if( queued > _limits.MaxQueuedCalls )
        {
            Interlocked.Decrement( ref _queued );
            throw new McpCallRejectedException(
                $"Server busy: more than {_limits.MaxQueuedCalls} calls are already queued." );
        }

        // The instance-wide execution lock never gives up on its own. A
        // user choice that is asked for while a call was already past these
        // checks but still queued would therefore keep it waiting. The hold
        // cancels those waits, so the queued call gives up and its agent
        // retries - which is the intended behavior.
        using CancellationTokenSource waiting = CancellationTokenSource.CreateLinkedTokenSource( ct );
        // Register before the second hold check. HoldForUserChoice bumps its counter before it
        // walks _waiting, so a racing hold either is seen here or cancels this token.
        _waiting[ waiting ] = 0;
        try
        {
            if( HeldForUserChoice )
            {
                throw new McpCallRejectedException( _userChoicePending );
            }

            await _executionLock.WaitAsync( waiting.Token ).ConfigureAwait( false );
        }
        catch( OperationCanceledException ) when( !ct.IsCancellationRequested )
        {
            // The cancel came from a hold, not from the caller. Turn it into the user-choice
            // rejection so the agent retries.
            Interlocked.Decrement( ref _queued );
            throw new McpCallRejectedException( _userChoicePending );
        }
        catch
        {
            // Caller cancellation or any other failure gives the reserved place back before
            // rethrowing.
            Interlocked.Decrement( ref _queued );
            throw;
        }
        finally
        {
            _waiting.TryRemove( waiting, out _ );
        }

        return new Lease( this );
    }

    /// <summary>
    /// Holds the gate while an operation waits for the user to answer.
    /// Calls waiting for the execution slot are cancelled and rejected.
    /// </summary>
    public IDisposable HoldForUserChoice()
    {
        // The counter is raised before waits are cancelled, so calls arriving meanwhile are
        // rejected. Holds can nest and the gate stays held until all are disposed.
        Interlocked.Increment( ref _userChoices );
        foreach( CancellationTokenSource waiting in _waiting.Keys )
        {
            try
            {
                // The waiter may already have disposed its source on leaving EnterAsync.
                // Exceptions from cancel callbacks are ignored too, so one failure does not stop
                // the rest being cancelled.
                waiting.Cancel();
            }
            catch( ObjectDisposedException )
            {
            }
            catch( Exception )
            {
            }
        }

        return new UserChoiceHold( this );
    }

    /// <summary>
    /// Releases the rate window of a disconnected session.
    /// </summary>
    public void ForgetSession( string sessionId )
    {
        // A later call with the same id starts a fresh window.
        _rateWindows.TryRemove( sessionId, out _ );
    }

    private void Release()
    {
        Interlocked.Decrement( ref _queued );
        // Only reached through Lease.Dispose, which guarantees one release per successful
        // EnterAsync.
        _executionLock.Release();
    }

    private void EndUserChoice()
    {
        Interlocked.Decrement( ref _userChoices );
    }

    private sealed class RateWindow
    {
        private readonly Queue<long> _ticks = new();
        private readonly int _maxCalls;

        public RateWindow( int maxCalls )
        {
            _maxCalls = maxCalls;
        }

        public bool TryRegisterCall()
        {
            long now = Environment.TickCount64;
            lock( _ticks )
            {
                // Ticks older than 60 s are dropped. TickCount64 is monotonic, so wall-clock
                // changes do not affect the window. With a limit of 60, the 61st call within any
                // 60 s is refused.
                while( _ticks.Count > 0 && now - _ticks.Peek() > 60_000 )
                {
                    _ticks.Dequeue();
                }

                // A refused call is not recorded, so rejections do not push the window forward.
                if( _ticks.Count >= _maxCalls )
                {
                    return false;
                }

                _ticks.Enqueue( now );
                return true;
            }
        }
    }

    private sealed class Lease : IDisposable
    {
        private McpCallGate? _gate;

        public Lease( McpCallGate gate )
        {
            _gate = gate;
        }

        public void Dispose()
        {
            // The exchange makes a second Dispose a no-op, even from another thread.
            McpCallGate? gate = Interlocked.Exchange( ref _gate, null );
            gate?.Release();
        }
    }

    private sealed class UserChoiceHold : IDisposable
    {
        private McpCallGate? _gate;

        public UserChoiceHold( McpCallGate gate )
        {
            _gate = gate;
        }

        public void Dispose()
        {
            McpCallGate? gate = Interlocked.Exchange( ref _gate, null );
            gate?.EndUserChoice();
        }
    }
}
