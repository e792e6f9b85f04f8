namespace BalanceGame.Audio;

/// <summary>
/// A bubble bursting at the surface: a tiny tone sweeping quickly upwards, as a drop does.
/// Bigger bubbles (size 0.5 to 1.5) sound lower and a little louder.
/// </summary>
internal sealed class BlubVoice : Voice
{
    private const float Duration = 0.12f;

    private readonly float pan;
    private readonly float from;
    private readonly float level;
    private float time;
    private float phase;
    private readonly FastRandom rng = new(NextSeed());

    public BlubVoice(float pan, float size)
    {
        this.pan = pan;
        size = Math.Max(size, 0.1f);
        // 450 Hz at size 1, ±10%.
        from = 450 / size * (0.9f + 0.2f * rng.Next());
        level = Math.Min(1, 0.5f + 0.4f * size);
    }

    protected override bool Render(out float left, out float right)
    {
        if (time >= Duration)
        {
            left = right = 0;
            return false;
        }

        // Up to 2.2 times the start over the first 40 ms, then holding.
        var frequency = from * (1 + 1.2f * MathF.Min(1, time / 0.04f));
        phase = Wrap(phase + frequency * Dt);
        // 3 ms rise, 25 ms decay.
        var envelope = (1 - MathF.Exp(-time / 0.003f)) * MathF.Exp(-time / 0.025f);
        var signal = MathF.Sin(TwoPi * phase) * envelope * level * 0.8f;

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }
}
