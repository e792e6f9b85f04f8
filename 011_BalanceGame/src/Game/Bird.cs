namespace BalanceGame.Game;

/// <summary>
/// A bird crossing the sky. A songbird flies in bounds, a few quick beats and then a short
/// glide; a swallow beats fast and weaves; a buzzard soars on slow beats. Each calls now and
/// then while it is over the board.
/// </summary>
internal sealed class Bird
{
    /// <summary>Sideways push of the wind, px/s at full wind.</summary>
    private const double WindDrift = 30;
    private const double Margin = 60;

    private readonly Random rng;
    private readonly double speed, baseY, phase;
    private double time, flapPhase, chirpTimer;

    public Bird(Random rng, BirdKind kind, int direction, double x, double y, double speed, double scale)
    {
        this.rng = rng;
        Kind = kind;
        Direction = direction;
        X = x;
        Y = baseY = y;
        this.speed = speed;
        Scale = scale;
        // Smaller birds have higher voices.
        VoicePitch = 1 / scale;
        phase = rng.NextDouble() * Math.PI * 2;
        flapPhase = rng.NextDouble() * Math.PI * 2;
        chirpTimer = NextChirp() * rng.NextDouble();
    }

    public BirdKind Kind { get; }
    /// <summary>1 flying right, -1 left.</summary>
    public int Direction { get; }
    public double X { get; private set; }
    public double Y { get; private set; }
    public double Scale { get; }
    public double VoicePitch { get; }
    /// <summary>Wing pose, -1 fully down to 1 fully up.</summary>
    public double Wing { get; private set; }
    /// <summary>True on the single update a call fires.</summary>
    public bool Chirped { get; private set; }
    public bool Finished => Direction > 0 ? X > GameWorld.Width + Margin : X < -Margin;

    /// <summary>Slowest and fastest cruising speed of a kind, px/s.</summary>
    public static (double Min, double Max) SpeedRange(BirdKind kind) => kind switch
    {
        BirdKind.Swallow => (150, 220),
        BirdKind.Buzzard => (45, 70),
        _ => (90, 130),
    };

    public void Update(double dt, double wind)
    {
        time += dt;
        Chirped = false;
        X += (Direction * speed + wind * WindDrift) * dt;

        switch (Kind)
        {
            case BirdKind.Swallow:
                // Fast beats and a quick weave up and down.
                flapPhase += dt * Math.PI * 2 * 9;
                Wing = Math.Sin(flapPhase);
                Y = baseY + 10 * Math.Sin(time * 2.3 + phase);
                break;
            case BirdKind.Buzzard:
                // Long glides on raised wings, a few slow beats in between.
                var beating = Math.Sin(time * 0.6 + phase) > 0.6;
                if (beating) flapPhase += dt * Math.PI * 2 * 2;
                Wing = beating ? Math.Sin(flapPhase) : 0.35;
                Y = baseY + 6 * Math.Sin(time * 0.4 + phase);
                break;
            default:
                // Bounding flight: beating for 60% of each 0.8 s bound, wings folded for the rest,
                // rising while it beats and sinking while it glides.
                var bound = (time + phase) % 0.8 / 0.8;
                if (bound < 0.6)
                {
                    flapPhase += dt * Math.PI * 2 * 12;
                    Wing = Math.Sin(flapPhase);
                }
                else Wing = -0.2;
                Y = baseY + 5 * Math.Cos(bound * Math.PI * 2);
                break;
        }

        chirpTimer -= dt;
        if (chirpTimer <= 0)
        {
            chirpTimer = NextChirp();
            // A call that falls while off the board is dropped rather than delayed.
            Chirped = X > 0 && X < GameWorld.Width;
        }
    }

    private double NextChirp() => Kind switch
    {
        BirdKind.Swallow => 1.5 + rng.NextDouble() * 2.5,
        BirdKind.Buzzard => 5 + rng.NextDouble() * 6,
        _ => 2 + rng.NextDouble() * 3,
    };
}
