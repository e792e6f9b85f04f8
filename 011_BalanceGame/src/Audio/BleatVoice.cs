namespace BalanceGame.Audio;

/// <summary>
/// A sheep's "baa": a buzzy sawtooth with a quick bleating tremolo through a vowel-like
/// band-pass. A bigger (nearer) animal sounds lower, longer and a little louder; the pitch
/// (0.5 to 2) sets its own voice.
/// </summary>
internal sealed class BleatVoice : Voice
{
    private readonly float pan;
    private readonly float duration;
    private readonly float frequency;
    private readonly float level;
    private float time;
    private float phase;
    private float tremoloPhase;
    private readonly FastRandom rng = new(NextSeed());
    private readonly Svf vowel = new();

    public BleatVoice(float pan, float size, float pitch)
    {
        this.pan = pan;
        // A non-positive size is taken as the smallest animal.
        size = Math.Max(size, 0.1f);
        // 250 Hz at size 1 and pitch 1; size 2.85 gives about 148 Hz.
        frequency = 250 * pitch / MathF.Sqrt(size) * (0.97f + 0.06f * rng.Next());
        duration = Math.Clamp(0.55f * MathF.Sqrt(size), 0.4f, 1.0f);
        level = Math.Min(1, 0.5f + 0.3f * size);
        vowel.Set(900 * pitch, 2);
    }

    protected override bool Render(out float left, out float right)
    {
        if (time >= duration)
        {
            left = right = 0;
            return false;
        }

        // The voice falls by 10% over the bleat.
        phase = Wrap(phase + frequency * (1 - 0.1f * time / duration) * Dt);
        // The bleat's quaver: a 7 Hz tremolo reaching 60% depth.
        tremoloPhase = Wrap(tremoloPhase + 7 * Dt);
        var tremolo = 1 - 0.6f * (0.5f + 0.5f * MathF.Sin(TwoPi * tremoloPhase));

        vowel.Process(2 * phase - 1);
        // 40 ms rise, and a fade over the last 40%.
        var envelope = Math.Min(1, time / 0.04f) * Math.Min(1, (duration - time) / (0.4f * duration));
        var signal = Math.Clamp(vowel.BandNormalized, -1, 1) * tremolo * envelope * level * 0.8f;

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }
}
