/*
 * Generates the endless background music one stereo sample at a time. A tick clock fires every
 * 0.375 s; on each tick a pluck may be added, and every 24 ticks the music moves to the next
 * chord. Render advances every pad note and pluck, sums them dry, and blends that sum with the
 * reverb's output. Render also prunes the pad and pluck lists as their notes fade, so the tick
 * logic only ever adds to them.
 */
namespace BalanceGame.Audio;

/// <summary>
/// The background music: a pad cycling through four chords (D, Bm, G, A)
/// with a slow breathing swell, and sparse plucked notes wandering up and
/// down a D major pentatonic scale, all sent through a reverb. Never
/// finishes.
/// </summary>
internal sealed class MusicVoice : Voice
{
    private const float TickSeconds = 0.375f;
    private const int TicksPerChord = 24;
    private const float PadAttack = 2.5f;
    private const float PadRelease = 4f;
    private const float PadLevel = 0.035f;
    private const float PluckLevel = 0.06f;
    private const int MaxPlucks = 8;

    /// <summary>
    /// MIDI note numbers, turned into frequencies by MidiToFrequency. Each chord holds for 24
    /// ticks, which is 9 s, so the four-chord cycle repeats every 36 s.
    /// </summary>
    private static readonly int[][] Chords =
    [
        [50, 57, 64, 66],
        [47, 54, 61, 62],
        [43, 50, 59, 66],
        [45, 52, 57, 64],
    ];

    private static readonly int[] Scale = [62, 64, 66, 69, 71, 74, 76, 78, 81];

    private float tickClock;
    private int tick;
    private float breathPhase;
    private readonly FastRandom rng = new(Environment.TickCount);
    private readonly Reverb reverb = new(0.86f, 0.35f);
    private readonly List<PadNote> pads = [];
    private readonly List<Pluck> plucks = [];
    /// <summary>
    /// Starts at -1 so that the constructor's NextChord plays chord 0 first.
    /// </summary>
    private int chordIndex = -1;
    private int melodyIndex = 3;

    public MusicVoice() => NextChord();

    protected override bool Render(out float left, out float right)
    {
        tickClock += Dt;
        if (tickClock >= TickSeconds)
        {
            // Subtracting keeps the remainder rather than zeroing it, so ticks stay on the 0.375 s
            // grid.
            tickClock -= TickSeconds;
            OnTick();
        }

        // A slow swell in the pad, about once every fourteen seconds.
        breathPhase = Wrap(breathPhase + 0.07f / SampleRate);
        var breath = 0.8f + 0.2f * MathF.Sin(TwoPi * breathPhase);

        var dryLeft = 0f;
        var dryRight = 0f;

        for (var i = pads.Count - 1; i >= 0; i--)
        {
            var pad = pads[i];

            if (pad.Releasing)
            {
                // A releasing note fades linearly from 1 to 0 over 4 s and is then dropped. The
                // loop runs backwards so RemoveAt can work in place.
                pad.Level -= 1 / (SampleRate * PadRelease);
                if (pad.Level <= 0)
                {
                    pads.RemoveAt(i);
                    continue;
                }
            }
            else if (pad.Level < 1)
            {
                // A new note rises over 2.5 s, so it overlaps the release of the outgoing chord.
                pad.Level = MathF.Min(1, pad.Level + 1 / (SampleRate * PadAttack));
            }

            // The right channel runs slightly sharp for width.
            pad.PhaseLeft = Wrap(pad.PhaseLeft + pad.Frequency * Dt);
            pad.PhaseRight = Wrap(pad.PhaseRight + pad.Frequency * 1.004f * Dt);

            // Squaring the linear level gives a gentler start to the fade-in and a softer tail to
            // the fade-out; the swell then scales it by 0.6-1.
            var level = pad.Level * pad.Level * PadLevel * breath;
            dryLeft += (MathF.Sin(TwoPi * pad.PhaseLeft)
                + 0.2f * MathF.Sin(4 * MathF.PI * pad.PhaseLeft)) * level;
            dryRight += (MathF.Sin(TwoPi * pad.PhaseRight)
                + 0.2f * MathF.Sin(4 * MathF.PI * pad.PhaseRight)) * level;
        }

        for (var i = plucks.Count - 1; i >= 0; i--)
        {
            var pluck = plucks[i];
            pluck.Time += Dt;

            // By 5 s the 1.1 s decay has brought the envelope down to about 1% of its peak, so the
            // pluck is dropped.
            if (pluck.Time > 5)
            {
                plucks.RemoveAt(i);
                continue;
            }

            pluck.Phase = Wrap(pluck.Phase + pluck.Frequency * Dt);

            var envelope = (1 - MathF.Exp(-pluck.Time / 0.004f))
                * MathF.Exp(-pluck.Time / 1.1f);
            var tone = MathF.Sin(TwoPi * pluck.Phase)
                + 0.3f * MathF.Sin(4 * MathF.PI * pluck.Phase)
                + 0.1f * MathF.Sin(6 * MathF.PI * pluck.Phase);

            Pan(tone * envelope * pluck.Amplitude, pluck.Pan, out var l, out var r);
            dryLeft += l;
            dryRight += r;
        }

        var (wetLeft, wetRight) = reverb.Process(dryLeft, dryRight);

        left = dryLeft * 0.7f + wetLeft * 0.6f;
        right = dryRight * 0.7f + wetRight * 0.6f;
        return true;
    }

    private void OnTick()
    {
        tick++;

        if (tick % TicksPerChord == 0)
            NextChord();

        // Plucks land more often on the even ticks.
        var onBeat = tick % 2 == 0;
        // On average 0.235 plucks are added per tick, which is about one every 1.6 s.
        if (rng.Next() < (onBeat ? 0.35f : 0.12f))
            AddPluck();
    }

    private void NextChord()
    {
        chordIndex = (chordIndex + 1) % Chords.Length;

        // Old notes are only marked as releasing, not removed, so they fade out while the new
        // chord swells in.
        foreach (var pad in pads)
            pad.Releasing = true;

        foreach (var note in Chords[chordIndex])
        {
            pads.Add(new PadNote
            {
                Frequency = MidiToFrequency(note),
                PhaseLeft = rng.Next(),
                PhaseRight = rng.Next(),
            });
        }
    }

    private void AddPluck()
    {
        // At eight plucks the tick adds none and the melody stays where it is.
        if (plucks.Count >= MaxPlucks)
            return;

        // A step of up to two scale degrees either way.
        var step = (int)MathF.Round(rng.NextSigned() * 2);
        // NextSigned times 2 lies in [-2, 2), so the rounded step is -2 to 2. The walk starts at
        // index 3, and the clamp keeps it inside the scale's nine notes.
        melodyIndex = Math.Clamp(melodyIndex + step, 0, Scale.Length - 1);

        plucks.Add(new Pluck
        {
            Frequency = MidiToFrequency(Scale[melodyIndex]),
            Pan = rng.NextSigned() * 0.5f,
            Amplitude = PluckLevel * (0.7f + 0.3f * rng.Next()),
        });
    }

    private sealed class PadNote
    {
        public float Frequency;
        public float PhaseLeft;
        public float PhaseRight;
        public float Level;
        public bool Releasing;
    }

    private sealed class Pluck
    {
        public float Frequency;
        public float Phase;
        public float Time;
        public float Pan;
        public float Amplitude;
    }
}
