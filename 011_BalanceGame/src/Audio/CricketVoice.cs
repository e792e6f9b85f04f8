namespace BalanceGame.Audio;

/// <summary>
/// A cricket's chirp: three or four short pulses of a pure 4.5 kHz tone, scaled by the pitch
/// (0.5 to 2).
/// </summary>
internal sealed class CricketVoice : Voice
{
    private const float PulseLength = 0.016f;
    private const float PulsePeriod = 0.04f;

    private readonly float pan;
    private readonly float frequency;
    private readonly int pulses;
    private float time;
    private float phase;
    private readonly FastRandom rng = new(NextSeed());

    public CricketVoice(float pan, float pitch)
    {
        this.pan = pan;
        frequency = 4500 * pitch;
        pulses = 3 + (int)(rng.Next() * 1.99f);
    }

    protected override bool Render(out float left, out float right)
    {
        if (time >= pulses * PulsePeriod)
        {
            left = right = 0;
            return false;
        }

        phase = Wrap(phase + frequency * Dt);
        var local = time % PulsePeriod;
        // Each pulse is a half-sine swell; the rest of the period is silent.
        var envelope = local < PulseLength ? MathF.Sin(MathF.PI * local / PulseLength) : 0;
        var signal = MathF.Sin(TwoPi * phase) * envelope * 0.7f;

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }
}
