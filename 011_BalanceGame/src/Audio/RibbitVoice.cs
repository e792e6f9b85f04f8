namespace BalanceGame.Audio;

/// <summary>
/// A ribbit: two quick rising pulse bursts, "rib" and a slightly higher "bit", brighter than a
/// croak. The pitch scale (0.5 to 2) moves the pulse rate and the formant together.
/// </summary>
internal sealed class RibbitVoice : Voice
{
    private const float Syllable = 0.075f;
    private const float Gap = 0.05f;
    private const float Duration = 2 * Syllable + Gap;

    private readonly float pan;
    private readonly float rate;
    private float time;
    private float phase;
    private readonly FastRandom rng = new(NextSeed());
    private readonly Svf formant = new();

    public RibbitVoice(float pan, float pitch)
    {
        this.pan = pan;
        rate = 160 * pitch * (0.95f + 0.1f * rng.Next());
        formant.Set(1100 * pitch, 3);
    }

    protected override bool Render(out float left, out float right)
    {
        if (time >= Duration)
        {
            left = right = 0;
            return false;
        }

        // The second syllable starts after the gap and sits 12% higher.
        var second = time >= Syllable + Gap;
        var local = second ? time - Syllable - Gap : time;
        var envelope = local < Syllable ? MathF.Sin(MathF.PI * local / Syllable) : 0;

        // Each syllable rises by 20% in pulse rate.
        phase += rate * (second ? 1.12f : 1) * (1 + 0.2f * local / Syllable) * Dt;
        // A buzzy sawtooth, one tooth per pulse, with a trace of noise.
        phase = Wrap(phase);
        formant.Process(2 * phase - 1 + rng.NextSigned() * 0.05f);
        var signal = Math.Clamp(formant.BandNormalized * 1.5f, -1, 1) * envelope * 0.6f;

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }
}
