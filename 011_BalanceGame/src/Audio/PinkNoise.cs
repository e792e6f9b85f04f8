namespace BalanceGame.Audio;

/// <summary>
/// A pink noise approximation: seven filter taps on white noise, weighted so
/// the level falls off by about 3 dB per octave.
/// </summary>
internal sealed class PinkNoise(int seed)
{
    private readonly FastRandom rng = new(seed);
    private float b0, b1, b2, b3, b4, b5, b6;

    /// <summary>
    /// The 0.11 brings the summed taps back to roughly unit level.
    /// </summary>
    public float Next()
    {
        var white = rng.NextSigned();

        // Each b is a leaky integrator of the white noise with its own decay; b5 alternates sign
        // and only trims the top end.
        b0 = 0.99886f * b0 + white * 0.0555179f;
        b1 = 0.99332f * b1 + white * 0.0750759f;
        b2 = 0.96900f * b2 + white * 0.1538520f;
        b3 = 0.86650f * b3 + white * 0.3104856f;
        b4 = 0.55000f * b4 + white * 0.5329522f;
        b5 = -0.7616f * b5 - white * 0.0168980f;

        var pink = b0 + b1 + b2 + b3 + b4 + b5 + b6 + white * 0.5362f;
        // b6 is set after the sum, so it adds the previous sample's white noise.
        b6 = white * 0.115926f;

        return pink * 0.11f;
    }
}
