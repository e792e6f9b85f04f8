namespace BalanceGame.Game;

/// <summary>
/// A zeppelin drifting to and fro in the background, alternating between a
/// far pass high up and a near pass lower down, with a pause at each turn.
/// </summary>
internal sealed class Zeppelin
{
    /// <summary>
    /// How far off screen to the left it drifts past before turning around.
    /// </summary>
    private const double Margin = 220;

    /// <summary>
    /// X beyond which it turns around when drifting right.
    /// </summary>
    private const double RightEdge = 1500;

    /// <summary>
    /// Supplied by the caller; every pass, height and wait is drawn from it.
    /// </summary>
    private readonly Random rng;

    private double time;
    private double wait;
    private double baseY;

    public Zeppelin(Random rng)
    {
        this.rng = rng;
        Direction = rng.NextDouble() < 0.5 ? 1 : -1;
        // Starts just off screen on the side it moves away from.
        X = Direction > 0 ? -Margin : RightEdge;
        // First appearance after 5-15 s.
        wait = 5 + rng.NextDouble() * 10;
        SetPass(near: rng.NextDouble() < 0.5);
    }

    /// <summary>
    /// Horizontal position.
    /// </summary>
    public double X { get; private set; }

    /// <summary>
    /// Height of the middle of the envelope.
    /// </summary>
    public double Y { get; private set; }

    /// <summary>
    /// Pose for drawing: 1 moving right, -1 left.
    /// </summary>
    public int Direction { get; private set; }

    /// <summary>
    /// True on the near pass: lower, bigger and faster.
    /// </summary>
    public bool Near { get; private set; }

    /// <summary>
    /// How big it is drawn; the near pass is bigger.
    /// </summary>
    public double Scale { get; private set; }

    /// <summary>
    /// Seconds since this zeppelin appeared, for animating it.
    /// </summary>
    public double Time => time;

    /// <summary>
    /// Nose tilt, swinging slowly up and down.
    /// </summary>
    public double Pitch { get; private set; }

    /// <summary>
    /// Drift speed; the near pass is faster.
    /// </summary>
    private double Speed => Near ? 26 : 16;

    public void Update(double dt)
    {
        // Y and Pitch are only set here, so both read 0 before the first Update.
        time += dt;

        // A slow bob and nose tilt, also while it waits at a turn.
        Y = baseY + Math.Sin(time * 0.35) * 4;
        // Same rate as the bob, offset by 1.2 rad so tilt and height do not peak together.
        Pitch = Math.Sin(time * 0.35 + 1.2) * 1.2;

        // The bob and tilt above keep running during the wait; only the drift stops.
        if (wait > 0)
        {
            wait -= dt;
            return;
        }

        X += Direction * Speed * dt;

        // Turns only once past the edge, so X overshoots by up to Speed * dt. Each turn switches
        // between near and far, so passes always alternate, with 8-20 s between them.
        if (Direction > 0 ? X > RightEdge : X < -Margin)
        {
            Direction = -Direction;
            wait = 8 + rng.NextDouble() * 12;
            SetPass(near: !Near);
        }

    }

    private void SetPass(bool near)
    {
        Near = near;

        Scale = near ? 0.95 : 0.6;

        // The near pass rides at 165-195 and the far pass at 95-120, each then bobbing by ±4.
        baseY = near
            ? 165 + rng.NextDouble() * 30
            : 95 + rng.NextDouble() * 25;
    }
}
