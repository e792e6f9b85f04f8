namespace BalanceGame.Audio;

/// <summary>
/// A splash in the water: two rising bubble tones, the second a little
/// later, and a few high drops falling back afterwards. Bigger splashes
/// sound lower and louder.
/// </summary>
internal sealed class SplashVoice : Voice
{
    /// <summary>
    /// The last drop can start at 370 ms; by 450 ms its 10 ms decay has brought it down by about
    /// e^-8.
    /// </summary>
    private const float Duration = 0.45f;
    private const int Drops = 4;

    private readonly float pan;
    private readonly float size;
    private readonly float pitch;
    private float time;
    private float bubblePhase1;
    private float bubblePhase2;
    private readonly FastRandom rng = new(NextSeed());
    private readonly float[] dropTimes = new float[Drops];
    private readonly float[] dropFrequencies = new float[Drops];
    private readonly float[] dropPhases = new float[Drops];

    public SplashVoice(float pan, float size)
    {
        this.pan = pan;
        this.size = size;
        // Bigger means lower: 0.92-1.08 divided by size. Size 1.5 gives about 0.61-0.72 and size
        // 0.5 about 1.84-2.16. size must be non-zero.
        pitch = (0.92f + 0.16f * rng.Next()) / size;

        for (var i = 0; i < Drops; i++)
        {
            // Drops start at 120-370 ms, at 1.8-3.3 kHz.
            dropTimes[i] = 0.12f + 0.25f * rng.Next();
            dropFrequencies[i] = 1800 + 1500 * rng.Next();
        }
    }

    protected override bool Render(out float left, out float right)
    {
        if (time >= Duration)
        {
            left = right = 0;
            return false;
        }

        var signal = Bubble(ref bubblePhase1, time, 200, 520, 0.07f, 0.5f);
        // The second bubble starts 50 ms later, higher and quieter.
        signal += Bubble(ref bubblePhase2, time - 0.05f, 320, 760, 0.05f, 0.25f);
        // Louder with size, capped at 1.2.
        signal *= MathF.Min(1.2f, size);

        for (var i = 0; i < Drops; i++)
        {
            var age = time - dropTimes[i];
            if (age < 0)
                continue;

            dropPhases[i] = Wrap(dropPhases[i] + dropFrequencies[i] * Dt);
            signal += MathF.Sin(TwoPi * dropPhases[i]) * MathF.Exp(-age / 0.01f) * 0.03f;
        }

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }

    /// <summary>
    /// One bubble tone rising from one frequency to another over its length,
    /// silent before t reaches 0.
    /// </summary>
    private float Bubble(ref float phase, float t, float from, float to, float length, float level)
    {
        // t is below 0 until a delayed bubble starts, and its phase stays put until then.
        if (t < 0)
            return 0;

        // The frequency rises linearly over length, then holds at to, scaled by pitch.
        var frequency = (from + (to - from) * MathF.Min(1, t / length)) * pitch;
        phase = Wrap(phase + frequency * Dt);

        // 3 ms rise; the decay is a little shorter than the sweep length.
        var envelope = (1 - MathF.Exp(-t / 0.003f)) * MathF.Exp(-t / (length * 0.9f));
        return MathF.Sin(TwoPi * phase) * envelope * level;
    }
}
