namespace BalanceGame.Audio;

/// <summary>
/// One plain frog croak: a rough buzz of glottal pulses at about 95 Hz through a throaty
/// band-pass, swelling and dying over a quarter second. The pitch scale (0.5 to 2) moves the
/// pulse rate and the formant together, so a smaller frog sounds higher.
/// </summary>
internal sealed class CroakVoice : Voice
{
    private const float Duration = 0.26f;

    private readonly float pan;
    private readonly float rate;
    private float time;
    private float phase;
    private readonly FastRandom rng = new(NextSeed());
    private readonly Svf formant = new();

    public CroakVoice(float pan, float pitch)
    {
        this.pan = pan;
        // Each croak varies by ±5%.
        rate = 95 * pitch * (0.95f + 0.1f * rng.Next());
        formant.Set(650 * pitch, 3);
    }

    protected override bool Render(out float left, out float right)
    {
        if (time >= Duration)
        {
            left = right = 0;
            return false;
        }

        // The pulse rate sags by 15% over the croak.
        phase += rate * (1 - 0.15f * time / Duration) * Dt;
        // A buzzy sawtooth, one tooth per glottal pulse, with a little noise for the rasp.
        phase = Wrap(phase);
        formant.Process(2 * phase - 1 + rng.NextSigned() * 0.08f);

        // A half-sine swell over the whole croak.
        var envelope = MathF.Sin(MathF.PI * time / Duration);
        var signal = Math.Clamp(formant.BandNormalized * 1.5f, -1, 1) * envelope * 0.6f;

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }
}
