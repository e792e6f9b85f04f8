/*
 * Synthesises one bird call as up to five timed notes. The constructor lays the notes out once: by
 * bird kind it picks a note count, harmonic weights, a level and per-note timing and frequencies,
 * with a per-voice random generator for variation. AddNote fills the parallel note arrays and
 * moves a running clock on, and the clock's final value becomes the call length. Render then finds
 * the note that covers the current time, sweeps or dips its frequency, and stops once that length
 * has passed.
 */
using BalanceGame.Game;

namespace BalanceGame.Audio;

/// <summary>
/// A short bird call: a quick twitter of swept notes for a swallow, one or
/// two long falling cries for a buzzard, and otherwise two or three notes
/// that dip in pitch in their middle.
/// </summary>
internal sealed class ChirpVoice : Voice
{
    private const int MaxNotes = 5;

    /// <summary>
    /// How many of the MaxNotes slots are filled: 3-5 for a swallow, 1-2 for a buzzard, 2-3
    /// otherwise.
    /// </summary>
    private readonly int notes;
    private readonly float total;
    private readonly float pan;
    private readonly bool dip;
    private readonly float second;
    private readonly float third;
    private readonly float level;
    private float time;
    /// <summary>
    /// One oscillator phase shared by all notes and carried from note to note, so each note starts
    /// where the last one left off.
    /// </summary>
    private float phase;
    private readonly FastRandom rng = new(NextSeed());
    private readonly float[] starts = new float[MaxNotes];
    private readonly float[] durations = new float[MaxNotes];
    private readonly float[] startFrequencies = new float[MaxNotes];
    private readonly float[] endFrequencies = new float[MaxNotes];

    public ChirpVoice(float pan, BirdKind kind, float voicePitch)
    {
        this.pan = pan;
        var t = 0f;
        // Each call varies the caller's pitch by up to 4% either way; for voicePitch 1 the result
        // lies between 0.96 and 1.04.
        var pitch = voicePitch * (0.96f + 0.08f * rng.Next());

        switch (kind)
        {
            case BirdKind.Swallow:
            {
                // Next is below 1, so the cast gives 0, 1 or 2, which makes 3-5 notes and stays
                // within MaxNotes.
                notes = 3 + (int)(rng.Next() * 2.99f);
                second = 0.1f;
                third = 0;
                level = 0.22f;

                var frequency = 4200 * pitch;
                for (var i = 0; i < notes; i++)
                {
                    AddNote(i, ref t,
                        0.03f + 0.02f * rng.Next(),
                        0.015f + 0.02f * rng.Next(),
                        frequency * (0.85f + 0.3f * rng.Next()),
                        0.8f + 0.45f * rng.Next());
                }
                break;
            }

            case BirdKind.Buzzard:
            {
                notes = rng.Next() < 0.7f ? 1 : 2;
                second = 0.25f;
                third = 0.1f;
                level = 0.18f;

                var frequency = 2500 * pitch;
                for (var i = 0; i < notes; i++)
                {
                    AddNote(i, ref t,
                        0.45f + 0.15f * rng.Next(),
                        0.25f,
                        frequency * (0.95f + 0.1f * rng.Next()),
                        0.55f);
                }
                break;
            }

            default:
            {
                notes = 2 + (int)(rng.Next() * 1.99f);
                second = 0.3f;
                third = 0.05f;
                level = 0.25f;
                dip = true;

                var frequency = 3200 * pitch;
                for (var i = 0; i < notes; i++)
                {
                    AddNote(i, ref t,
                        0.06f + 0.03f * rng.Next(),
                        0.06f + 0.04f * rng.Next(),
                        frequency,
                        1);
                }
                break;
            }
        }

        // The sum of every note and every gap, the trailing gap included, so a single buzzard cry
        // lasts 0.7-0.85 s.
        total = t;
    }

    /// <summary>
    /// Places note index at time t, sweeping from frequency to frequency *
    /// sweep, and moves t on past the note and the gap after it.
    /// </summary>
    private void AddNote(int index, ref float t, float duration, float gap, float frequency, float sweep)
    {
        starts[index] = t;
        durations[index] = duration;
        startFrequencies[index] = frequency;
        endFrequencies[index] = frequency * sweep;
        t += duration + gap;
    }

    protected override bool Render(out float left, out float right)
    {
        if (time >= total)
        {
            left = right = 0;
            return false;
        }

        var signal = 0f;

        for (var i = 0; i < notes; i++)
        {
            var progress = (time - starts[i]) / durations[i];
            if (progress < 0 || progress >= 1)
                continue;

            // A dipping note falls to 75% of its frequency at mid-note, where the sine is 1, and
            // then climbs back; its end frequency is not used.
            var frequency = dip
                ? startFrequencies[i] * (1 - 0.25f * MathF.Sin(MathF.PI * progress))
                : startFrequencies[i] + (endFrequencies[i] - startFrequencies[i]) * progress;

            phase = Wrap(phase + frequency * Dt);

            // Squared below, so each note fades in and out with no click at either end.
            var envelope = MathF.Sin(MathF.PI * progress);
            signal = (MathF.Sin(TwoPi * phase)
                + second * MathF.Sin(4 * MathF.PI * phase)
                + third * MathF.Sin(6 * MathF.PI * phase)) * envelope * envelope * level;
            // Every gap is positive, so note windows never overlap and at most one note is
            // sounding.
            break;
        }

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }
}
