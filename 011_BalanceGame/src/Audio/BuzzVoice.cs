namespace BalanceGame.Audio;

/// <summary>
/// A persistent buzz with one slot per tone: a sawtooth with a slight
/// frequency wobble, through a band-pass whose centre follows the pitch.
/// Never finishes - the mixer keeps on summing it, silent while a slot's
/// level is near 0.
/// </summary>
internal sealed class BuzzVoice : Voice
{
    public const int Slots = 2;

    private const float BasePitch = 200;
    private const float Wobble = 0.035f;

    private readonly Slot[] slots = new Slot[Slots];

    public BuzzVoice()
    {
        // Both slots would otherwise always start out in step with each
        // other on the same wobble; offset a touch so they do not.
        for (var i = 0; i < Slots; i++)
            slots[i] = new Slot { WobblePhase = i * 0.37f };
    }

    /// <summary>
    /// The game-side targets a slot follows, smoothed in the audio thread:
    /// its level, pan and pitch.
    /// </summary>
    public void Set(int slot, float level, float pan, float pitch)
    {
        // slot must be 0 to Slots - 1. This is called from the game thread; the targets are
        // volatile because Render reads them on the audio thread.
        var s = slots[slot];
        s.TargetLevel = level;
        s.TargetPan = pan;
        s.TargetPitch = pitch;
    }

    protected override bool Render(out float left, out float right)
    {
        left = right = 0;

        foreach (var s in slots)
        {
            // All smoothers run even while a slot is silent, so it comes
            // back in where its targets are.
            var level = s.Level.Next(s.TargetLevel);
            // The Pitch smoother starts from 0 and glides up while the level is still low, so a
            // slot fades in at about its set pitch.
            var pitch = s.Pitch.Next(s.TargetPitch);
            var pan = s.Pan.Next(s.TargetPan);
            // A silent slot keeps its phases where they stopped and continues from there when it
            // comes back.
            if (level < 0.0005f)
                continue;

            s.WobblePhase = Wrap(s.WobblePhase + 0.00014739229f);
            // ±3.5% wobble: at pitch 1 the frequency moves between 193 and 207 Hz.
            var frequency = (BasePitch * pitch)
                 * (1 + Wobble * MathF.Sin(TwoPi * s.WobblePhase));

            // Phase is a 0-1 ramp; 2 * Phase - 1 below turns it into a sawtooth in [-1, 1).
            s.Phase = Wrap(s.Phase + frequency * Dt);

            // Coefficients are refreshed only on every 32nd sample, sparing the tangent in Set on
            // the rest. Counter starts at 0, so the first audible sample sets them. The centre is
            // 800 Hz at pitch 1 and 1125 Hz at pitch 2.
            if ((s.Counter++ & 31) == 0)
                s.Filter.Set(475 + 325 * pitch, 1.4f);
            s.Filter.Process(2 * s.Phase - 1);

            var signal = s.Filter.Band * level * 0.3f;

            Pan(signal, pan, out var l, out var r);
            left += l;
            right += r;
        }

        // Never finishes.
        return true;
    }

    private sealed class Slot
    {
        public volatile float TargetLevel;
        public volatile float TargetPan;
        public float Phase;
        public float WobblePhase;
        public int Counter;
        public readonly Svf Filter = new();
        public readonly Smoother Level = new(0.15f);
        public readonly Smoother Pan = new(0.1f);
        public readonly Smoother Pitch = new(0.1f);
        public volatile float TargetPitch = 1;
    }
}
