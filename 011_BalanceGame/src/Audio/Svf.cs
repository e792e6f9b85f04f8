namespace BalanceGame.Audio;

/// <summary>
/// The Cytomic state variable filter: low-pass, band-pass and high-pass
/// outputs from one update per sample.
/// </summary>
internal sealed class Svf
{
    private float ic1;
    private float ic2;
    private float a1, a2, a3;
    private float k;

    /// <summary>
    /// The last sample's three outputs.
    /// </summary>
    public float Low { get; private set; }
    public float Band { get; private set; }
    public float High { get; private set; }

    /// <summary>Band / q, so the band-pass peaks near unity gain.</summary>
    public float BandNormalized => Band * k;

    public void Set(float cutoff, float q)
    {
        // Kept below 0.45 of the sample rate because the tangent grows without bound as the cutoff
        // nears half the sample rate.
        var fc = Math.Clamp(cutoff, 10, SampleRate * 0.45f);
        var g = MathF.Tan(MathF.PI * fc / SampleRate);
        // k is the damping: a lower q gives a wider, flatter band.
        k = 1 / q;
        a1 = 1 / (1 + g * (g + k));
        a2 = g * a1;
        a3 = g * a2;
    }

    /// <summary>
    /// Until Set has been called the coefficients are all 0, and Process passes the input through
    /// as High with Low and Band at 0.
    /// </summary>
    public void Process(float x)
    {
        // ic1 and ic2 hold the two integrator states between samples.
        var v3 = x - ic2;
        var v1 = a1 * ic1 + a2 * v3;
        var v2 = ic2 + a2 * ic1 + a3 * v3;
        ic1 = 2 * v1 - ic1;
        ic2 = 2 * v2 - ic2;

        Low = v2;
        Band = v1;
        High = x - k * v1 - v2;
    }
}
