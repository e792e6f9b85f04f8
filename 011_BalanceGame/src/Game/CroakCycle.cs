namespace BalanceGame.Game;

/// <summary>
/// The frog's calling: quiet water most of the time, then a series of short croaks, or now and
/// then a ribbit. Each croak swells the sac out and back once; a ribbit pulses it twice.
/// </summary>
internal sealed class CroakCycle
{
    private const double CroakLength = 0.28, CroakGap = 0.12;
    private readonly Random rng;
    private double pause;
    private double croakTime;
    private int croaksLeft;

    public bool Calling => croaksLeft > 0;
    /// <summary>A croak begins this frame.</summary>
    public bool Croaked { get; private set; }
    public bool Ribbit { get; private set; }
    public bool SeriesEnded { get; private set; }

    /// <summary>How far the sac is out this moment, 0 to 1; zero while silent.</summary>
    public double Inflation { get; private set; }

    public CroakCycle(Random rng)
    {
        this.rng = rng;
        Rest();
    }

    /// <summary>Falls silent and waits a few seconds before the next series.</summary>
    public void Rest()
    {
        croaksLeft = 0;
        Inflation = 0;
        pause = 2 + rng.NextDouble() * 4;
    }

    public void Update(double dt)
    {
        // These flags hold for one frame only, because every Update clears them.
        Croaked = SeriesEnded = false;

        if (croaksLeft == 0)
        {
            pause -= dt;
            if (pause <= 0)
            {
                Ribbit = rng.NextDouble() < 0.25;
                // A ribbit series has 1 or 2 calls and a croak series has 2 to 4.
                croaksLeft = Ribbit ? 1 + rng.Next(2) : 2 + rng.Next(3);
                croakTime = 0;
                // The first croak starts on the very frame the pause runs out.
                Croaked = true;
            }
            return;
        }

        croakTime += dt;
        // Each croak takes 0.4 s in all. The remainder is carried over so the timing does not
        // drift.
        if (croakTime >= CroakLength + CroakGap)
        {
            croakTime -= CroakLength + CroakGap;
            // The silence after a series lasts 5 to 13 s, longer than the 2 to 6 s set by Rest.
            if (--croaksLeft > 0) Croaked = true;
            else { pause = 5 + rng.NextDouble() * 8; SeriesEnded = true; }
        }

        // The sac swells and empties over each croak and stays in through the gap.
        Inflation = croaksLeft <= 0 || croakTime >= CroakLength ? 0
            : Ribbit ? 0.8 * Math.Abs(Math.Sin(Math.Tau * croakTime / CroakLength))
            : Math.Sin(Math.PI * croakTime / CroakLength);
    }
}
