/*
 * Renders a half-second pop, one sample at a time. Three parts are summed and panned: a 4 ms noise
 * burst through a 1200 Hz high-pass, a sine plop whose pitch falls from 1560 towards 260 Hz with
 * an 18 ms time constant, and four droplet tones. The droplets' start times and pitches are drawn
 * at random once, in the constructor.
 */
namespace BalanceGame.Audio;

/// <summary>
/// A short wet pop: a filtered noise burst, a falling sine plop and a few
/// high droplets scattered over the first quarter second.
/// </summary>
internal sealed class PopVoice : Voice
{
    private const float Duration = 0.5f;

    private readonly float pan;
    private float time;
    private float plopPhase;
    private readonly FastRandom rng = new(Environment.TickCount);
    private readonly Svf burstFilter = new();
    private readonly float[] dropletTimes = new float[4];
    private readonly float[] dropletFrequencies = new float[4];
    private readonly float[] dropletPhases = new float[4];

    public PopVoice(float pan)
    {
        this.pan = pan;
        burstFilter.Set(1200, 0.7f);

        for (var i = 0; i < dropletTimes.Length; i++)
        {
            // Droplets start between 30 and 250 ms in, at 2500-5000 Hz.
            dropletTimes[i] = 0.03f + 0.22f * rng.Next();
            dropletFrequencies[i] = 2500 + 2500 * rng.Next();
        }
    }

    protected override bool Render(out float left, out float right)
    {
        if (time >= Duration)
        {
            left = right = 0;
            return false;
        }

        burstFilter.Process(rng.NextSigned() * MathF.Exp(-time / 0.004f));
        var signal = burstFilter.High * 0.7f;

        var plopFrequency = 260 + 1300 * MathF.Exp(-time / 0.018f);
        plopPhase = Wrap(plopPhase + plopFrequency * Dt);
        // A 0.8 ms attack avoids a click; after it the plop decays with a 45 ms time constant.
        var plopEnvelope = MathF.Exp(-time / 0.045f) * (1 - MathF.Exp(-time / 0.0008f));
        signal += MathF.Sin(TwoPi * plopPhase) * plopEnvelope * 0.55f;

        for (var i = 0; i < dropletTimes.Length; i++)
        {
            var age = time - dropletTimes[i];
            // A droplet is silent until its start time and then rings with a 15 ms decay.
            if (age < 0)
                continue;

            dropletPhases[i] = Wrap(dropletPhases[i] + dropletFrequencies[i] * Dt);
            signal += MathF.Sin(TwoPi * dropletPhases[i]) * MathF.Exp(-age / 0.015f) * 0.08f;
        }

        time += Dt;
        Pan(signal, pan, out left, out right);
        return true;
    }
}
