namespace BalanceGame.Audio;

/// <summary>
/// A soft ping, like a small glass bell: A6 with a quieter fifth above and a faint octave,
/// ringing out over about a second.
/// </summary>
internal sealed class PlingVoice : Voice
{
    private const float Duration = 1.2f;

    private readonly float pan;
    private readonly float frequency = MidiToFrequency(93);
    private float time;
    private float phase1, phase2, phase3;

    public PlingVoice(float pan) => this.pan = pan;

    protected override bool Render(out float left, out float right)
    {
        if (time >= Duration)
        {
            left = right = 0;
            return false;
        }

        phase1 = Wrap(phase1 + frequency * Dt);
        phase2 = Wrap(phase2 + frequency * 1.5f * Dt);
        phase3 = Wrap(phase3 + frequency * 2 * Dt);
        // 3 ms rise; the upper partials die away faster than the fundamental.
        var attack = 1 - MathF.Exp(-time / 0.003f);
        var signal = (MathF.Sin(TwoPi * phase1) * MathF.Exp(-time / 0.3f) * 0.6f
            + MathF.Sin(TwoPi * phase2) * MathF.Exp(-time / 0.15f) * 0.25f
            + MathF.Sin(TwoPi * phase3) * MathF.Exp(-time / 0.08f) * 0.1f) * attack;

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }
}
