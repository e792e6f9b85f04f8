namespace BalanceGame.Audio;

/// <summary>
/// The plank slamming into its stop: a dull low knock falling from 75 Hz to 45 Hz with a short
/// muffled click on top. Louder with intensity (0 to 1).
/// </summary>
internal sealed class ThudVoice : Voice
{
    private const float Duration = 0.4f;

    private readonly float intensity;
    private readonly float pan;
    private float time;
    private float phase;
    private readonly FastRandom rng = new(NextSeed());
    private readonly Svf click = new();

    public ThudVoice(float intensity, float pan)
    {
        this.intensity = intensity;
        this.pan = pan;
        // The click keeps only the noise below about 900 Hz, so it sounds like wood, not a tick.
        click.Set(900, 0.7f);
    }

    protected override bool Render(out float left, out float right)
    {
        if (time >= Duration)
        {
            left = right = 0;
            return false;
        }

        // The pitch sags from 75 Hz towards 45 Hz with a 60 ms time constant.
        var frequency = 45 + 30 * MathF.Exp(-time / 0.06f);
        phase = Wrap(phase + frequency * Dt);
        // 2 ms rise, 90 ms decay.
        var body = MathF.Sin(TwoPi * phase)
            * (1 - MathF.Exp(-time / 0.002f))
            * MathF.Exp(-time / 0.09f)
            * 0.7f;

        // A 5 ms burst of noise.
        click.Process(rng.NextSigned() * MathF.Exp(-time / 0.005f));
        var signal = (body + click.Low * 0.3f) * intensity;

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }
}
