using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace TelraDor;

/// <summary>
/// What answering a PIN prompt came to: its state plus the remaining attempts.
/// </summary>
public readonly record struct OaxPinPromptResult(OaxPinPromptState State, int AttemptsLeft = 0)
{
	/// <summary>
	/// Converting from a bare state always sets AttemptsLeft to 0.
	/// </summary>
	public static implicit operator OaxPinPromptResult(OaxPinPromptState state) => new(state, 0);
}

/// <summary>
/// Result of an unlock attempt: the status plus the remaining attempts.
/// </summary>
public sealed class OaxUnlockResult
{
	/// <summary>Attempt status.</summary>
	public required OaxUnlockStatus Status { get; init; }
	/// <summary>Remaining attempts.</summary>
	public int AttemptsLeft { get; init; }

	/// <summary>True when this attempt unlocked.</summary>
	public bool IsUnlocked => Status == OaxUnlockStatus.Unlocked;
}

/// <summary>
/// PIN gate for the MCP tools.
///
/// There is one PIN per gate, generated when the gate is created. One session at a
/// time holds the unlock. Another session that submits the right PIN meanwhile gets
/// <see cref="OaxUnlockStatus.InstanceBusy"/>. Failed attempts are counted across all
/// sessions. After <see cref="MaxAttempts"/> failures the gate stays locked until the
/// PIN is regenerated. An empty PIN never matches.
/// </summary>
public sealed class OaxMcpPinGate
{
	/// <summary>PIN length: five digits, 00000-99999.</summary>
	public const int PinLength = 5;

	/// <summary>Unlock attempts until the PIN must be changed.</summary>
	public const int MaxAttempts = 5;

	private readonly object _sync = new();
	private readonly HashSet<string> _unlockedSessions = new(StringComparer.Ordinal);
	// Set when the first session unlocks, cleared when the last unlocked session goes.
	private DateTime? _holderSince;
	private string _pin;
	// One count for all sessions, reset by a successful unlock or a new PIN.
	private int _failedAttempts;

	/// <summary>Raised whenever lock state changes, so the GUI can refresh.</summary>
	public event EventHandler? Changed;

	/// <summary>
	/// Creates the gate with a generated PIN.
	/// </summary>
	public OaxMcpPinGate()
	{
		_pin = CreatePin();
	}

	/// <summary>Current PIN (for GUI display).</summary>
	public string Pin
	{
		get { lock (_sync) { return _pin; } }
	}

	/// <summary>True while no attempts are left.</summary>
	public bool IsLocked
	{
		// Uses the same threshold as TryUnlock, so IsLocked is true exactly when TryUnlock answers
		// Locked without checking the PIN.
		get { lock (_sync) { return _failedAttempts >= MaxAttempts; } }
	}

	/// <summary>Attempts that are left before the gate locks.</summary>
	public int AttemptsLeft
	{
		// The count only increases while it is below MaxAttempts, so it never exceeds it. The
		// clamp keeps the result at 0 or above either way.
		get { lock (_sync) { return Math.Max(0, MaxAttempts - _failedAttempts); } }
	}

	/// <summary>Session holding the unlock, or null.</summary>
	public string? HolderSessionId
	{
		// Adding is refused while another session holds the unlock, so the set holds at most one
		// entry and this returns that entry.
		get { lock (_sync) { foreach (var id in _unlockedSessions) return id; return null; } }
	}

	/// <summary>
	/// Since when the current holder is holding it: set when the first session unlocks,
	/// cleared when the last one goes.
	/// </summary>
	public DateTime? HolderSince
	{
		get { lock (_sync) { return _holderSince; } }
	}

	/// <summary>Whether this session has unlocked.</summary>
	public bool IsSessionUnlocked(string sessionId)
	{
		if (string.IsNullOrEmpty(sessionId)) return false;
		lock (_sync) { return _unlockedSessions.Contains(sessionId); }
	}

	/// <summary>
	/// Checks the PIN and unlocks the current session. The trimmed PIN is compared as a
	/// whole string (not by numeric content, so leading zeros matter).
	/// </summary>
	public OaxUnlockResult TryUnlock(string sessionId, string? pin)
	{
		// An empty id throws here. IsSessionUnlocked answers false for it, and ForgetSession
		// ignores it.
		if (string.IsNullOrEmpty(sessionId)) throw new ArgumentException("Session id must not be empty.", nameof(sessionId));

		var stateGrew = false;
		OaxUnlockResult result;
		lock (_sync)
		{
			// Once locked, no attempt is checked until the PIN is regenerated.
			if (_failedAttempts >= MaxAttempts)
			{
				result = new OaxUnlockResult { Status = OaxUnlockStatus.Locked, AttemptsLeft = 0 };
			}
			else if (string.IsNullOrWhiteSpace(pin))
			{
				// A missing PIN is not counted as a failure.
				result = new OaxUnlockResult { Status = OaxUnlockStatus.PinMissing, AttemptsLeft = MaxAttempts - _failedAttempts };
			}
			else if (string.Equals(pin.Trim(), _pin, StringComparison.Ordinal)
				&& _unlockedSessions.Count > 0 && !_unlockedSessions.Contains(sessionId))
			{
				// Right PIN, but another session already holds the unlock.
				result = new OaxUnlockResult { Status = OaxUnlockStatus.InstanceBusy, AttemptsLeft = MaxAttempts - _failedAttempts };
			}
			else
			{
				// This branch covers the right PIN with no holder, the holder repeating its own
				// unlock, and any wrong PIN.
				var ok = string.Equals(pin.Trim(), _pin, StringComparison.Ordinal);
				if (ok)
				{
					var added = _unlockedSessions.Add(sessionId);
					if (added) _holderSince = DateTime.Now;
					// If the holder repeats the right PIN with no failures recorded, nothing
					// changes and no event is raised.
					stateGrew = added || _failedAttempts != 0;
					_failedAttempts = 0;
					result = new OaxUnlockResult { Status = OaxUnlockStatus.Unlocked, AttemptsLeft = MaxAttempts };
				}
				else
				{
					// A wrong PIN counts against every session, the holder's included. After 4
					// failures, the fifth returns Locked with 0 attempts left.
					_failedAttempts++;
					stateGrew = true;
					var left = Math.Max(0, MaxAttempts - _failedAttempts);
					result = new OaxUnlockResult
					{
						Status = left == 0 ? OaxUnlockStatus.Locked : OaxUnlockStatus.WrongPin,
						AttemptsLeft = left,
					};
				}
			}
		}

		// The event is raised after the lock is released, so handlers run without holding _sync.
		// PinMissing, InstanceBusy and Locked-on-entry raise nothing.
		if (stateGrew) Changed?.Invoke(this, EventArgs.Empty);
		return result;
	}

	/// <summary>
	/// Operator generates a new PIN manually: the attempt count is reset and every
	/// session unlock is withdrawn.
	/// </summary>
	public void Regenerate()
	{
		lock (_sync)
		{
			_pin = CreatePin();
			_failedAttempts = 0;
			_unlockedSessions.Clear();
			_holderSince = null;
		}

		Changed?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Gives the unlocked line back and issues a fresh PIN: every session unlock is
	/// withdrawn and the attempt count is reset. Does nothing and returns false while no
	/// session is unlocked.
	/// </summary>
	public bool ReleaseLineAndReissuePin()
	{
		bool released;
		lock (_sync)
		{
			// With no holder this does nothing, even while the gate is locked. In that case only
			// Regenerate clears the lockout.
			released = _unlockedSessions.Count > 0;
			if (released)
			{
				var next = CreatePin();
				_unlockedSessions.Clear();
				_holderSince = null;
				_pin = next;
				_failedAttempts = 0;
			}
		}

		if (released) Changed?.Invoke(this, EventArgs.Empty);
		return released;
	}

	/// <summary>Tears down the unlock of a finished session.</summary>
	public void ForgetSession(string? sessionId)
	{
		if (string.IsNullOrEmpty(sessionId)) return;
		bool removed;
		lock (_sync)
		{
			removed = _unlockedSessions.Remove(sessionId);
			if (_unlockedSessions.Count == 0) _holderSince = null;
		}
		if (removed) Changed?.Invoke(this, EventArgs.Empty);
	}

	private static string CreatePin()
	{
		// 10^5 = 100000.
		var limit = (int)Math.Pow(10, PinLength);
		// The upper bound is exclusive, giving 0 to 99999. "D5" pads with zeros, so 42 becomes
		// "00042", which keeps every PIN five characters long for the ordinal comparison.
		var value = RandomNumberGenerator.GetInt32(0, limit);
		return value.ToString("D" + PinLength);
	}
}
