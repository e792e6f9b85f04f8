/*
 * Adds a stereo reverb tail to one sample pair per call. Process mixes the input down to mono,
 * runs it through four parallel combs per channel, scales their sum, and passes it through two
 * allpasses in series. Only the wet signal is returned, so the caller blends in the dry. Each
 * instance holds its own delay lines, so its tail belongs to the stream fed through it.
 */
namespace BalanceGame.Audio;

/// <summary>
/// A Freeverb-style reverb: four damped feedback combs into two allpasses,
/// per channel, with the right channel's delays slightly longer for width.
/// </summary>
internal sealed class Reverb
{
    /// <summary>
    /// Delay lengths in samples; the right channel adds Spread to each one.
    /// </summary>
    private static readonly int[] CombLengths = [1116, 1188, 1277, 1356];
    private static readonly int[] AllpassLengths = [556, 441];
    private const int Spread = 23;
    /// <summary>
    /// Scales the sum of the four combs.
    /// </summary>
    private const float Gain = 0.25f;

    private readonly Comb[] combsLeft, combsRight;
    private readonly Allpass[] allpassLeft, allpassRight;

    private readonly float feedback, damp;

    public Reverb(float feedback = 0.84f, float damp = 0.3f)
    {
        this.feedback = feedback;
        this.damp = damp;

        combsLeft = [.. CombLengths.Select(l => new Comb(l))];
        combsRight = [.. CombLengths.Select(l => new Comb(l + Spread))];

        allpassLeft = [.. AllpassLengths.Select(l => new Allpass(l))];
        allpassRight = [.. AllpassLengths.Select(l => new Allpass(l + Spread))];
    }

    public (float left, float right) Process(float left, float right)
    {
        // Mono-summed input into both channels' tanks.
        var input = (left + right) * 0.25f;

        var wetLeft = 0f;
        var wetRight = 0f;
        for (var i = 0; i < combsLeft.Length; i++)
        {
            wetLeft += combsLeft[i].Process(input, feedback, damp);
            wetRight += combsRight[i].Process(input, feedback, damp);
        }

        wetLeft *= Gain;
        wetRight *= Gain;

        foreach (var allpass in allpassLeft)
            wetLeft = allpass.Process(wetLeft);
        foreach (var allpass in allpassRight)
            wetRight = allpass.Process(wetRight);

        return (wetLeft, wetRight);
    }

    private sealed class Comb(int length)
    {
        private readonly float[] buffer = new float[length];
        private int index;
        private float store;

        public float Process(float input, float feedback, float damp)
        {
            var output = buffer[index];
            // A one-pole low-pass on the fed-back signal; a larger damp darkens the tail faster.
            store = output * (1 - damp) + store * damp;
            // With feedback below 1, each pass round the loop is quieter, so the tail dies away.
            buffer[index] = input + store * feedback;

            // Wrapping the index makes the buffer a ring that is length samples long.
            if (++index >= buffer.Length)
                index = 0;

            return output;
        }
    }

    private sealed class Allpass(int length)
    {
        private readonly float[] buffer = new float[length];
        private int index;

        public float Process(float input)
        {
            var delayed = buffer[index];
            buffer[index] = input + delayed * 0.5f;

            if (++index >= buffer.Length)
                index = 0;

            return delayed - input;
        }
    }
}
