using System.Windows;

namespace BalanceGame.Game;

/// <summary>
/// A butterfly that visits a few flowers or sheep backs in the meadow, rests on each for a
/// while, and then flies off the side of the board.
/// </summary>
internal sealed class Butterfly
{
    /// <summary>
    /// SheepEdge also sets the 60 px range over which flight eases into a landing (gather and
    /// straddle below).
    /// </summary>
    private const double Speed = 55, Steering = 2, WindDrift = 25, SheepChance = 0.35;
    private const double PlaneTolerance = 8, SheepMargin = 150, SheepEdge = 60, Reach = 12;

    private readonly Random rng;
    private readonly IReadOnlyList<MeadowFlower> flowers;
    private readonly IReadOnlyList<Sheep> sheep;
    private readonly double wanderPhase, flapFrequency, flightTop, floor;

    private MeadowFlower? flowerTarget;
    private Sheep? sheepTarget;
    private double sheepSpot;
    private Point path, exit;
    private double time, restTimer, flapPhase;
    private int visitsLeft;

    /// <summary>How open the wings are; follows the flapping in flight and a slow breathing
    /// while at rest.</summary>
    public double Wing { get; private set; } = 1;

    /// <summary>
    /// A floor of positive infinity never clamps the flight path.
    /// </summary>
    public Butterfly(Random rng, IReadOnlyList<MeadowFlower> flowers, IReadOnlyList<Sheep> sheep,
        bool fromLeft, double depth, double flightTop = 470, double floor = double.PositiveInfinity)
    {
        this.rng = rng; this.flowers = flowers; this.sheep = sheep; this.flightTop = flightTop; this.floor = floor; Depth = depth;
        wanderPhase = rng.NextDouble() * Math.PI * 2;
        flapFrequency = 6 + rng.NextDouble() * 2;
        visitsLeft = 1 + rng.Next(3);
        ForeHue = rng.NextDouble() * 360;
        HindHue = Wrap360(ForeHue + (rng.NextDouble() - 0.5) * 80);
        SpotHue = Wrap360(ForeHue + 150 + rng.NextDouble() * 60);
        Saturation = 0.6 + rng.NextDouble() * 0.35;
        Size = 0.9 + rng.NextDouble() * 0.3;
        // She enters 30 px beyond her starting side, somewhere from flightTop to flightTop + 110.
        path = new Point(fromLeft ? -30 : GameWorld.Width + 30, flightTop + rng.NextDouble() * 110);
        Position = path;
        Velocity = new Vector(fromLeft ? Speed : -Speed, 0);
        Facing = fromLeft ? 1 : -1;
        // This can call Leave at once if no sheep is picked and no flower is free; she then only
        // crosses the board.
        ChooseTarget(null, 0, 0);
    }

    /// <summary>Where the body hangs: above the flower, over the back of the sheep's wool.</summary>
    public Point Position { get; private set; }
    public Vector Velocity { get; private set; }
    public ButterflyState State { get; private set; }
    public int Facing { get; private set; }
    /// <summary>Ground Y of the plane being flown.</summary>
    public double Depth { get; private set; }

    public double ForeHue { get; }
    public double HindHue { get; }
    /// <summary>The eyespot in the corner of each hind wing, a colour of her own.</summary>
    public double SpotHue { get; }
    public double Saturation { get; }
    public double Size { get; }

    public bool Finished { get; private set; }

    public void Update(double dt, double worldTime, double wind)
    {
        time += dt;

        if (State == ButterflyState.Resting)
        {
            // At rest the wings open and close slowly and she rides along with the flower or sheep.
            Wing = 0.55 + 0.45 * Math.Cos(time * 2.2);
            Position = path = RestPoint(worldTime, wind);
            if (sheepTarget != null) Facing = sheepTarget.Direction;
            restTimer -= dt;
            // She also takes off early when a sheep covers her flower or her sheep walks away.
            if (restTimer <= 0 || !TargetFree(worldTime, wind)) TakeOff(worldTime, wind);
            return;
        }

        // Passing the current flower keeps it out of the new choice.
        if (State == ButterflyState.Flying && !TargetFree(worldTime, wind))
            ChooseTarget(flowerTarget, worldTime, wind);

        flapPhase += dt * Math.PI * 2 * flapFrequency;
        Wing = 0.25 + 0.75 * Math.Cos(flapPhase);

        Point destination = State == ButterflyState.Flying ? RestPoint(worldTime, wind) : exit;
        Vector toward = destination - path;
        var distance = toward.Length;

        // Within 4 px of the rest point she lands.
        if (State == ButterflyState.Flying && distance < 4)
        {
            State = ButterflyState.Resting;
            // She rests 3 to 7 s on a sheep and 2 to 6 s on a flower.
            restTimer = sheepTarget != null ? 3 + rng.NextDouble() * 4 : 2 + rng.NextDouble() * 4;
            Velocity = default;
            if (sheepTarget != null) Facing = sheepTarget.Direction;
            return;
        }

        // Head for the target and weave across the heading, then let the wind add its beat.
        var drift = new Vector(wind * WindDrift, 0);
        if (distance > 0.001)
        {
            var unit = toward / distance;
            var across = new Vector(-unit.Y, unit.X);
            // At 0 px gather is 0.25 and from 45 px on it is 1, so speed and weave shrink only on
            // the final approach.
            var gather = Math.Min(1, distance / SheepEdge + 0.25);
            var wobble = (Math.Sin(time * 1.7 + wanderPhase) * 45 + Math.Sin(time * 0.9 + 2 * wanderPhase) * 30) * gather;
            // Straddle rises from 0 at 60 px to 1 at the target, so the wind is cancelled where
            // she settles. At 30 px half the drift is countered.
            var straddle = Math.Clamp(1 - distance / SheepEdge, 0, 1);
            var desired = unit * Speed * gather + across * wobble - drift * straddle;
            // The blend factor is capped at 1 so a long frame cannot overshoot the desired
            // velocity.
            Velocity += (desired - Velocity) * Math.Min(1, Steering * dt);
        }
        path += (Velocity + drift) * dt;
        if (path.Y > floor) path = new Point(path.X, floor);
        // Facing flips only above 5 px/s sideways, so near-vertical flight does not flicker left
        // and right.
        if (Math.Abs(Velocity.X) > 5) Facing = Velocity.X > 0 ? 1 : -1;

        // A little lift on each wingbeat, settling between them; this is the body's bob.
        var bob = Math.Min(1, distance / 20) * Math.Sin(flapPhase) * 2.5;
        Position = path + new Vector(0, -bob);

        // The exit lies 70 px out, so she is finished after passing 50 px, before she reaches it.
        if (State == ButterflyState.Leaving && (path.X < -50 || path.X > GameWorld.Width + 50))
            Finished = true;
    }

    private Point RestPoint(double worldTime, double wind) => sheepTarget == null
        ? FlowerPoint(flowerTarget!, worldTime, wind)
        : sheepTarget.BackTop(sheepSpot);

    private static Point FlowerPoint(MeadowFlower flower, double worldTime, double wind)
        => flower.HeadPosition(worldTime, wind) + new Vector(0, -6);

    /// <summary>A sheep may have wandered off since she chose her route, and a flower may have
    /// been covered by a sheep; check before touching down.</summary>
    private bool TargetFree(double worldTime, double wind) => sheepTarget == null
        ? FlowerFree(flowerTarget!, worldTime, wind)
        : SheepStillThere(sheepTarget, SheepEdge);

    /// <summary>
    /// Choosing needs 150 px of room, staying only 60 px, so a chosen sheep can walk a while before
    /// it counts as gone.
    /// </summary>
    private static bool SheepStillThere(Sheep s, double margin) => !s.Finished && s.X > margin && s.X < GameWorld.Width - margin;

    /// <summary>A flower is not free while a sheep no nearer than her plane covers its head.</summary>
    private bool FlowerFree(MeadowFlower flower, double worldTime, double wind)
    {
        var head = FlowerPoint(flower, worldTime, wind);
        foreach (var s in sheep)
            if (!(s.GroundY > Depth) && Rect.Inflate(s.Bounds, Reach, Reach).Contains(head)) return false;
        return true;
    }

    private void ChooseTarget(MeadowFlower? previous, double worldTime, double wind)
    {
        sheepTarget = null;

        // A sheep is picked only on a 35% roll and only if one is close enough to her plane.
        if (sheep.Count > 0 && rng.NextDouble() < SheepChance)
        {
            // On the sheep's own plane and clear of the board at both ends.
            var candidates = sheep.Where(s => Math.Abs(s.GroundY - Depth) <= PlaneTolerance
                && SheepStillThere(s, SheepMargin)).ToList();
            if (candidates.Count > 0)
            {
                sheepTarget = candidates[rng.Next(candidates.Count)];
                sheepSpot = (rng.NextDouble() - 0.5) * 0.8;
                // She takes on the sheep's exact plane, which can differ from hers by up to 8.
                Depth = sheepTarget.GroundY;
                State = ButterflyState.Flying;
                return;
            }
        }

        // The flower she just left is excluded by identity, so she never lands twice in a row on
        // the same one.
        var free = flowers.Where(f => !ReferenceEquals(f, previous) && FlowerFree(f, worldTime, wind)).ToList();
        if (free.Count == 0) { Leave(); return; }
        flowerTarget = free[rng.Next(free.Count)];
        State = ButterflyState.Flying;
    }

    private void TakeOff(double worldTime, double wind)
    {
        // She pushes off straight up.
        Velocity = new Vector(0, -35);
        // Only a flower is excluded on the next choice; after a sheep any flower is allowed.
        var departed = sheepTarget == null ? flowerTarget : null;
        // visitsLeft starts at 1 to 3 and drops with each take-off.
        if (--visitsLeft > 0) ChooseTarget(departed, worldTime, wind);
        else Leave();
    }

    private void Leave()
    {
        sheepTarget = null;
        // The exit side is drawn again, apart from the entry side. Its Y lies from flightTop − 70
        // to flightTop + 60.
        exit = new Point(rng.NextDouble() < 0.5 ? -70 : GameWorld.Width + 70, flightTop - 70 + rng.NextDouble() * 130);
        State = ButterflyState.Leaving;
    }

    /// <summary>
    /// This also maps negative angles, for example −20 to 340.
    /// </summary>
    private static double Wrap360(double degrees) => ((degrees % 360) + 360) % 360;
}
