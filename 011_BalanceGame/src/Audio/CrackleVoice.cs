namespace BalanceGame.Audio;

/// <summary>
/// A stretch of faint crackle, a dry leaf breaking up: random tiny clicks, thick at first and
/// thinning out over 0.4 s, kept above 1.5 kHz.
/// </summary>
internal sealed class CrackleVoice : Voice
{
    private const float Duration = 0.4f;

    private readonly float pan;
    private float time;
    private float click;
    private readonly FastRandom rng = new(NextSeed());
    private readonly Svf filter = new();

    public CrackleVoice(float pan)
    {
        this.pan = pan;
        filter.Set(1500, 0.7f);
    }

    protected override bool Render(out float left, out float right)
    {
        if (time >= Duration)
        {
            left = right = 0;
            return false;
        }

        // About 180 clicks a second at the start, none at the end.
        if (rng.Next() < 180 * Dt * (1 - time / Duration))
            click = 0.4f + 0.6f * rng.Next();
        // Each click dies in about a millisecond.
        click *= 0.98f;
        filter.Process(rng.NextSigned() * click);
        var signal = Math.Clamp(filter.High, -1, 1) * 0.7f;

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }
}
