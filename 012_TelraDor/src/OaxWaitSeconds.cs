using System.Diagnostics;

namespace TelraDor;

/// <summary>
/// The <c>waitSeconds</c> contract that every FP- and PMC-mutating tool exposes.
/// <para>
/// <c>waitSeconds</c> bounds how long such a tool waits for the application to become quiet
/// before it returns.
/// </para>
/// </summary>
internal static class OaxWaitSeconds
{
    /// <summary>The argument name every FP- and PMC-mutating tool uses.</summary>
    public const string ArgumentName = "waitSeconds";

    /// <summary>The default wait, in seconds.</summary>
    public const int Default = 60;

    /// <summary>The maximum wait, in seconds.</summary>
    public const int Maximum = 240;

    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);

    /// <summary>Polls <paramref name="isQuiet"/> until it reports quiet or <paramref name="waitSeconds"/> elapses, whichever comes first.</summary>
    public static async Task WaitUntilAsync(Func<bool> isQuiet, int waitSeconds, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(isQuiet);

        var elapsed = Stopwatch.StartNew();
        var limit = TimeSpan.FromSeconds(waitSeconds);

        // Checked before any pause, so an already quiet application returns at once.
        while (!isQuiet())
        {
            var remaining = limit - elapsed.Elapsed;
            // A timeout returns normally, just as quiet does. Zero or negative waitSeconds returns
            // after one check.
            if (remaining <= TimeSpan.Zero)
                return;

            // Caps the last pause at the time left, so 0.2 s remaining sleeps 0.2 s, not 0.5 s.
            // Cancellation throws from here.
            await Task.Delay(remaining < PollInterval ? remaining : PollInterval, ct).ConfigureAwait(false);
        }
    }
}
