namespace BalanceGame.Audio;

/// <summary>
/// The wind: pink noise through a band-pass, a little different on each side for width. Its
/// level and brightness follow <see cref="Strength"/> (the wind value, -1 to 1), and it drifts
/// towards the side the wind blows to. Never finishes; a faint breath stays at calm.
/// </summary>
internal sealed class WindVoice : Voice
{
    private readonly PinkNoise noiseLeft = new(NextSeed());
    private readonly PinkNoise noiseRight = new(NextSeed());
    private readonly Svf filterLeft = new();
    private readonly Svf filterRight = new();
    private readonly Smoother level = new(0.3f);
    private readonly Smoother pan = new(0.8f);
    private float swellPhase;
    private int counter;
    private volatile float strength;

    /// <summary>Set from the game thread, read on the audio thread.</summary>
    public float Strength
    {
        get => strength;
        set => strength = value;
    }

    protected override bool Render(out float left, out float right)
    {
        var s = Math.Min(1, MathF.Abs(strength));
        // A slow swell of ±15%, about once every eight seconds.
        swellPhase = Wrap(swellPhase + 0.13f * Dt);
        var swell = 0.85f + 0.15f * MathF.Sin(TwoPi * swellPhase);
        // A calm 0.04 breath rising to full level at strength 1.
        var l = level.Next((0.04f + 0.96f * s) * swell);
        var p = pan.Next(MathF.Sign(strength) * 0.35f * s);

        // The band opens upwards with the wind: 350 Hz at calm, 1250 Hz at full strength.
        // Refreshed every 64th sample, sparing the tangent in Set on the rest.
        if ((counter++ & 63) == 0)
        {
            var cutoff = 350 + 900 * s;
            filterLeft.Set(cutoff, 0.7f);
            filterRight.Set(cutoff * 1.07f, 0.7f);
        }
        filterLeft.Process(noiseLeft.Next());
        filterRight.Process(noiseRight.Next());

        // Pan moves the balance only: at p 0 both sides keep their own noise at full level.
        left = filterLeft.BandNormalized * l * 0.5f * Math.Min(1, 1 - p);
        right = filterRight.BandNormalized * l * 0.5f * Math.Min(1, 1 + p);
        return true;
    }
}
