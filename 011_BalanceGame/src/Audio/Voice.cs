namespace BalanceGame.Audio;

/// <summary>
/// A synthesised sound: renders one stereo frame at a time until it reports that it has
/// finished, scaled by <see cref="Gain"/>.
/// </summary>
internal abstract class Voice : ISampleSource
{
    public const int SampleRate = 44100;

    /// <summary>Seconds per sample.</summary>
    protected const float Dt = 1f / SampleRate;
    protected const float TwoPi = MathF.PI * 2;

    private static int seeds = Environment.TickCount;

    public float Gain { get; init; } = 1;

    /// <summary>One stereo frame; false once the voice has finished (the frame is then unused).</summary>
    protected abstract bool Render(out float left, out float right);

    public int Read(float[] buffer, int offset, int count)
    {
        // Frames are written whole, so count is taken as an even number of samples.
        for (var i = 0; i + 1 < count; i += 2)
        {
            if (!Render(out var left, out var right))
                return i;
            buffer[offset + i] = left * Gain;
            buffer[offset + i + 1] = right * Gain;
        }
        return count;
    }

    /// <summary>Keeps a phase in [0, 1).</summary>
    protected static float Wrap(float phase) => phase - MathF.Floor(phase);

    /// <summary>Equal-power pan: -1 is hard left, 0 the middle (each side at 0.707), 1 hard right.</summary>
    protected static void Pan(float signal, float pan, out float left, out float right)
    {
        var angle = (Math.Clamp(pan, -1, 1) + 1) * MathF.PI / 4;
        left = signal * MathF.Cos(angle);
        right = signal * MathF.Sin(angle);
    }

    /// <summary>A different seed for every voice, also when several start in the same tick.</summary>
    protected static int NextSeed() => Interlocked.Add(ref seeds, 7919);

    /// <summary>Equal temperament with A4 (note 69) at 440 Hz.</summary>
    protected static float MidiToFrequency(int note) => 440f * MathF.Pow(2, (note - 69) / 12f);
}
