/*
 * Renders a 0.2 s fish-jump splash, one sample at a time. A sine glides from 280 to 650 Hz over
 * the first 50 ms, with a 3 ms rise and a 40 ms decay. White noise fading over 20 ms runs through
 * an 1800 Hz band-pass and is added on top.
 */
namespace BalanceGame.Audio;

/// <summary>
/// The small splash of a fish jumping: a short rising tone with a burst of
/// band-passed spray noise.
/// </summary>
internal sealed class FishJumpVoice : Voice
{
    private const float Duration = 0.2f;

    private readonly float pan;
    private float time;
    private float phase;
    private readonly FastRandom rng = new(NextSeed());
    private readonly Svf spray = new();

    public FishJumpVoice(float pan)
    {
        this.pan = pan;
        spray.Set(1800, 1);
    }

    protected override bool Render(out float left, out float right)
    {
        if (time >= Duration)
        {
            left = right = 0;
            return false;
        }

        var frequency = 280 + 370 * MathF.Min(1, time / 0.05f);
        phase = Wrap(phase + frequency * Dt);

        var body = MathF.Sin(TwoPi * phase)
            * (1 - MathF.Exp(-time / 0.003f))
            * MathF.Exp(-time / 0.04f)
            * 0.4f;

        spray.Process(rng.NextSigned() * MathF.Exp(-time / 0.02f));
        // BandNormalized keeps the spray near unity gain before its 0.25 mix.
        var signal = body + spray.BandNormalized * 0.25f;

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }
}
