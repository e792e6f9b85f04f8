using System.Windows;

namespace BalanceGame.Game;

/// <summary>
/// A bumblebee that comes in from one side, visits a few flowers in turn, sits on each for a
/// moment riding its sway, and then flies off the board.
/// </summary>
internal sealed class Bumblebee
{
    private const double Speed = 70, Steering = 3, WindDrift = 15, Landed = 4;

    private readonly Random rng;
    private readonly IReadOnlyList<MeadowFlower> flowers;
    private readonly double flightTop, floor, wanderPhase;
    private MeadowFlower? target;
    private Point path, exit;
    private double time, restTimer;
    private int visitsLeft;
    private bool leaving;

    /// <summary>
    /// A floor of positive infinity never clamps the flight path.
    /// </summary>
    public Bumblebee(Random rng, IReadOnlyList<MeadowFlower> flowers, bool fromLeft,
        double flightTop = 480, double floor = double.PositiveInfinity)
    {
        this.rng = rng; this.flowers = flowers; this.flightTop = flightTop; this.floor = floor;
        wanderPhase = rng.NextDouble() * Math.PI * 2;
        VoicePitch = 0.9 + rng.NextDouble() * 0.2;
        visitsLeft = 2 + rng.Next(3);
        path = Position = new Point(fromLeft ? -30 : GameWorld.Width + 30, flightTop + rng.NextDouble() * 80);
        Velocity = new Vector(fromLeft ? Speed : -Speed, 0);
        Facing = fromLeft ? 1 : -1;
        Choose(null);
    }

    public Point Position { get; private set; }
    public Vector Velocity { get; private set; }
    public int Facing { get; private set; }
    /// <summary>False while sitting on a flower.</summary>
    public bool Flying { get; private set; } = true;
    public double VoicePitch { get; }
    public bool Finished { get; private set; }

    public void Update(double dt, double worldTime, double wind)
    {
        time += dt;
        if (!Flying)
        {
            // Sitting: she rides the flower head as it sways.
            Position = path = Perch(target!, worldTime, wind);
            if ((restTimer -= dt) <= 0)
            {
                Flying = true;
                Velocity = new Vector(0, -30);
                if (--visitsLeft > 0) Choose(target);
                else Leave();
            }
            return;
        }

        var destination = leaving ? exit : Perch(target!, worldTime, wind);
        var toward = destination - path;
        var distance = toward.Length;
        if (!leaving && distance < Landed)
        {
            Flying = false;
            Velocity = default;
            restTimer = 1.5 + rng.NextDouble() * 2.5;
            return;
        }

        var drift = new Vector(wind * WindDrift, 0);
        if (distance > 0.001)
        {
            var unit = toward / distance;
            // Slows over the last 50 px and cancels the wind as she settles.
            var gather = Math.Min(1, distance / 50 + 0.2);
            var settle = Math.Clamp(1 - distance / 50, 0, 1);
            // A heavy, slightly erratic hum of a flight.
            var wobble = new Vector(Math.Sin(time * 3.1 + wanderPhase), Math.Sin(time * 4.3 + 2 * wanderPhase)) * 25 * gather;
            var desired = unit * Speed * gather + wobble - drift * settle;
            Velocity += (desired - Velocity) * Math.Min(1, Steering * dt);
        }
        path += (Velocity + drift) * dt;
        if (path.Y > floor) path = new Point(path.X, floor);
        if (Math.Abs(Velocity.X) > 5) Facing = Velocity.X > 0 ? 1 : -1;
        Position = path;

        if (leaving && (path.X < -50 || path.X > GameWorld.Width + 50))
            Finished = true;
    }

    private static Point Perch(MeadowFlower flower, double worldTime, double wind)
        => flower.HeadPosition(worldTime, wind) + new Vector(0, -5);

    /// <summary>Any flower but the one just left; with none, she leaves.</summary>
    private void Choose(MeadowFlower? previous)
    {
        var free = flowers.Where(f => !ReferenceEquals(f, previous)).ToList();
        if (free.Count == 0) { Leave(); return; }
        target = free[rng.Next(free.Count)];
    }

    private void Leave()
    {
        leaving = true;
        exit = new Point(rng.NextDouble() < 0.5 ? -70 : GameWorld.Width + 70, flightTop - 60 + rng.NextDouble() * 120);
    }
}
