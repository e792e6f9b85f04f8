using System.Windows;

namespace BalanceGame.Game;

/// <summary>
/// A diving beetle in the pond: it swims in strokes between goals, rises to the surface for air
/// when its breath runs out, and rests on stones and plants.
/// </summary>
internal sealed class DivingBeetle
{
    /// <summary>Half the body's length along its axis.</summary>
    public const double HalfLength = 13;
    private const double StrokeTime = 0.6, TurnRate = 3;
    private const double Arrived = 10;

    private readonly Random rng;
    private readonly PondSection section;

    private Point goal;
    private BeetleState next;
    private double airTimer, stay, stroke;
    private WaterPlant? perch;
    private int perchJoint;

    public DivingBeetle(Random rng, PondSection section, Point at)
    {
        this.rng = rng; this.section = section; Position = at;
        // She starts facing straight right or straight left.
        Heading = rng.NextDouble() < 0.5 ? 0 : Math.PI;
        airTimer = 10 + rng.NextDouble() * 30;
        stroke = rng.NextDouble();
        ChooseGoal();
    }

    public BeetleState State { get; private set; }
    /// <summary>The head, not the middle: the axis runs head to tail.</summary>
    public Point Position { get; private set; }
    public double Heading { get; private set; }
    /// <summary>How open the swimming legs are, 0 closed under the shell, 1 cocked wide.</summary>
    public double Legs { get; private set; }

    public void Update(double dt)
    {
        switch (State)
        {
            case BeetleState.Swimming:
                // Her air runs out while she swims; the next goal she picks is the surface.
                airTimer -= dt;
                Swim(dt);
                break;
            case BeetleState.Breathing:
                // She turns toward π/2, head down, and holds the head HalfLength − 1 below the
                // surface, so the rear end reaches the air.
                Heading += Math.Clamp(Math.PI / 2 - Heading, -TurnRate * dt, TurnRate * dt);
                Position = new Point(Position.X + Math.Sin(section.Time * 0.8) * 2 * dt,
                    section.SurfaceY(Position.X) + HalfLength - 1);
                Legs = 0.6;
                // Done breathing, she lets a bubble go and swims off with fresh air.
                if ((stay -= dt) <= 0)
                {
                    section.AddBubbles(new Point(Position.X, Position.Y - HalfLength), 1);
                    // The next trip to the surface comes after 30 to 60 s of swimming.
                    airTimer = 30 + rng.NextDouble() * 30;
                    goal = section.RandomOpenWater();
                    next = BeetleState.Swimming;
                    State = BeetleState.Swimming;
                }
                break;

            case BeetleState.Resting:
                // On a plant she follows its joint as it sways. On a stone perch is null and she
                // stays where she landed.
                if (perch != null) Position = perch.Joints[perchJoint];
                Legs = 0.3;
                if ((stay -= dt) <= 0) { perch = null; ChooseGoal(); State = BeetleState.Swimming; }
                break;
        }
    }

    private void Swim(double dt)
    {
        stroke += dt / StrokeTime;
        // stroke stays in [0, 1), and one full stroke takes 0.6 s.
        if (stroke >= 1) stroke -= 1;
        // Power stroke first, the legs sweeping back; then the slow glide with the legs brought
        // forward again.
        double speed;
        // The power phase takes the first 20% of the stroke, with speed going from 30 to 140. The
        // glide then decays from 140 to about 14.3 at the end.
        if (stroke < 0.2) { Legs = stroke / 0.2; speed = 30 + 110 * (stroke / 0.2); }
        else { Legs = 1 - (stroke - 0.2) / 0.8; speed = 12 + 128 * Math.Exp(-(stroke - 0.2) * 5); }

        var toward = goal - Position;
        var distance = toward.Length;
        // Slowing down over the last stretch to the goal.
        speed *= Math.Clamp(distance / 40, 0.3, 1);

        var bearing = Math.Atan2(toward.Y, toward.X);
        // IEEERemainder folds the angle difference into [−π, π], so she always turns the short way
        // round.
        Heading += Math.Clamp(Math.IEEERemainder(bearing - Heading, Math.Tau), -TurnRate * dt, TurnRate * dt);

        // The step is capped at the remaining distance so she never overshoots the goal.
        var step = Math.Min(distance, speed * dt);
        var x = Position.X + Math.Cos(Heading) * step;
        var y = Position.Y + Math.Sin(Heading) * step;
        // She stays below the surface and above the ground.
        const double minY = PondSection.Surface + 7;
        // Math.Max keeps the upper bound at least minY where the ground is high, since Math.Clamp
        // needs min ≤ max.
        Position = new Point(x, Math.Clamp(y, minY, Math.Max(minY, section.GroundY(x) - 6)));

        // The distance is the one measured before this step.
        if (distance < Arrived) Arrive();
    }

    private void Arrive()
    {
        switch (next)
        {
            case BeetleState.Breathing: stay = 3 + rng.NextDouble() * 5; State = BeetleState.Breathing; break;
            case BeetleState.Resting: stay = 4 + rng.NextDouble() * 6; State = BeetleState.Resting; break;
            // A Swimming goal has no stop, so a new goal is picked at once.
            default: ChooseGoal(); break;
        }
    }

    private void ChooseGoal()
    {
        const double surfaceY = PondSection.Surface + 7;

        // Out of air: head for the surface.
        if (airTimer <= 0)
        {
            // The breathing spot is up to 100 px to either side, kept 40 px inside the water's
            // edges.
            var x = Math.Clamp(Position.X + (rng.NextDouble() - 0.5) * 200, section.WaterLeft + 40, section.WaterRight - 40);
            goal = new Point(x, surfaceY); next = BeetleState.Breathing;
            return;
        }

        var interest = rng.NextDouble();
        // The rolls give 20% stone, 20% plant and the rest open water. With no stones, a roll
        // under 0.2 can still pick a plant.
        if (interest < 0.2 && section.Stones.Count > 0)
        {
            var stone = section.Stones[rng.Next(section.Stones.Count)];
            // Just above the stone.
            goal = new Point(stone.X + (rng.NextDouble() - 0.5) * stone.RadiusX, stone.Y - stone.RadiusY - 4);
            next = BeetleState.Resting;
        }
        else if (interest < 0.4 && section.Plants.Count > 0)
        {
            // Part way up one of the plants.
            perch = section.Plants[rng.Next(section.Plants.Count)];
            // The joint index runs from a quarter of the way up to about three quarters; 12 joints
            // give 3 to 8.
            perchJoint = perch.Joints.Length / 4 + rng.Next(Math.Max(1, perch.Joints.Length / 2));
            goal = perch.Joints[perchJoint];
            next = BeetleState.Resting;
        }
        else { perch = null; goal = section.RandomOpenWater(); next = BeetleState.Swimming; }

        // The goal must lie in the water, below the surface and above the ground.
        if (goal.Y > section.GroundY(goal.X) - 6 || goal.Y < surfaceY)
        { perch = null; goal = section.RandomOpenWater(); next = BeetleState.Swimming; }
    }
}
