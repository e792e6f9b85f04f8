namespace BalanceGame.Audio;

/// <summary>
/// Xorshift32 with a float conversion: a cheap, allocation-free generator for
/// the per-sample noise in the voices.
/// </summary>
internal sealed class FastRandom
{
    private uint state;

    /// <summary>
    /// The multiply spreads nearby seeds apart. The | 1 makes the state non-zero, since xorshift
    /// started from 0 returns 0 forever.
    /// </summary>
    public FastRandom(int seed) => state = (uint)seed * 2654435761u | 1;

    /// <summary>Uniform in [0, 1).</summary>
    public float Next()
    {
        state ^= state << 13;
        state ^= state >> 17;
        state ^= state << 5;
        return state * (1f / 4294967296f);
    }

    /// <summary>Uniform in [-1, 1).</summary>
    public float NextSigned() => Next() * 2 - 1;
}
