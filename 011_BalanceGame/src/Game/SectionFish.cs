using System.Windows;
using System.Windows.Media;

namespace BalanceGame.Game;

/// <summary>
/// A fish in one pond section: it cruises, hides among the plants, nibbles at stones, stems and
/// the ground, flees when startled and leaps out of the water after midges.
/// </summary>
internal sealed class SectionFish(Random rng, PondSection section, double size, Color body, Point at)
{
    public const double Scale = 3;
    private const double PitchLimit = 0.6;
    private const double PitchRate = 1;
    private const double TurnTime = 0.45;
    private const double Arrived = 20;
    private const double SettleDistance = 30;
    private const double TurnBehind = 40;
    private const double ApproachPitch = 0.9;
    private const double NoseLength = 9.5;
    private const double JumpLength = 90;
    private const double CatchDistance = 20;

    public double Size { get; } = size;
    public Color Body { get; } = body;
    public SectionFishState State { get; private set; }
    public Point Position { get; private set; } = at;
    public int Facing { get; private set; } = rng.NextDouble() < 0.5 ? 1 : -1;
    public double Pitch { get; private set; }
    public double TailPhase { get; private set; } = rng.NextDouble() * Math.PI * 2;
    /// <summary>Turning on the spot changes which way is forward: +1 side-on, 0 edge-on, -1 side-on.</summary>
    public double FacingScale => turn < 1 ? turnFrom * Math.Cos(Math.PI * turn) : Facing;
    public FishJump Jump { get; private set; }
    public bool Jumped { get; private set; }
    public bool Splashed { get; private set; }
    public bool Free => State == SectionFishState.Cruising;

    private readonly Random rng = rng;
    private readonly PondSection section = section;
    private readonly double cruiseSpeed = 25 + rng.NextDouble() * 15;
    private Point goal = section.RandomOpenWater();
    private bool arrived;
    private double stay;
    /// <summary>Turning on the spot, from this horizontal look to the one ahead.</summary>
    private double turn = 1, turnFrom;
    /// <summary>Whether a nibbling fish is down over the ground it grazes (versus at a stone or stem).</summary>
    private bool nibblesGround;

    public void Update(double dt)
    {
        // These are one-frame flags, cleared every update so they read true only on the frame the
        // leap or the splash happens.
        Jumped = Splashed = false;
        // An on-the-spot turn runs in every state and takes TurnTime, 0.45 s, from 0 to 1.
        if (turn < 1)
            turn = Math.Min(1, turn + dt / TurnTime);
        switch (State)
        {
            case SectionFishState.Cruising:
                if (SwimTowards(goal, cruiseSpeed, PitchLimit, dt) < Arrived)
                    ChooseNext();
                break;
            case SectionFishState.Hiding:
                if (!arrived)
                {
                    arrived = SwimTowards(goal, cruiseSpeed * 0.7, ApproachPitch, dt) < Arrived;
                    break;
                }
                // Pitch eases back to level at no more than PitchRate rad/s.
                Pitch += Math.Clamp(-Pitch, -PitchRate * dt, PitchRate * dt);
                // While hidden, the fish drifts 3 px/s forward and bobs, kept inside the turning
                // margin of the water.
                Position = new Point(
                    Math.Clamp(Position.X + Facing * 3 * dt, section.WaterLeft + TurnBehind, section.WaterRight - TurnBehind),
                    Position.Y + Math.Sin(TailPhase * 0.3) * 2 * dt);
                TailPhase += dt * 2;
                stay -= dt;
                if (stay <= 0)
                    Cruise();
                break;
            case SectionFishState.Nibbling:
                Nibble(dt);
                break;
            case SectionFishState.Rising:
                if (SwimTowards(goal, cruiseSpeed * 1.5, ApproachPitch, dt) < Arrived)
                    Leap();
                break;
            case SectionFishState.Jumping:
                Fly(dt);
                break;
            case SectionFishState.Fleeing:
                fleeTime += dt;
                // Flight starts at 10× cruise speed and decays; after 1 s it is about 2.5× (1 +
                // 9·e^-1.8). The fish gives up after 4 s even if it has not arrived.
                var flee = cruiseSpeed * (1 + 9 * Math.Exp(-fleeTime * 1.8));
                if (SwimTowards(goal, flee, PitchLimit, dt) < Arrived || fleeTime > 4)
                    Cruise();
                break;
        }
    }

    private double fleeTime;
    private double peckTimer;
    private double peckTime = 1;

    /// <summary>
    /// Swims to the spot in front of what it grazes and turns to face it; there it takes pecks,
    /// sometimes stirring up mud from the ground.
    /// </summary>
    private void Nibble(double dt)
    {
        if (!arrived)
        {
            // Nibbling needs a tighter arrival (8 px rather than 20) so the mouth ends up on the
            // contact point.
            arrived = SwimTowards(goal, cruiseSpeed * 0.8, ApproachPitch, dt) < Arrived * 0.4;
            if (arrived)
                TurnTo(nibbleFacing);
            return;
        }
        Pitch += Math.Clamp(nibblePitch - Pitch, -PitchRate * dt, PitchRate * dt);
        TailPhase += dt * 2.5;
        peckTimer -= dt;
        if (peckTimer <= 0)
        {
            // The next peck comes 0.5–0.9 s later. Resetting peckTime starts the lunge.
            peckTimer = 0.5 + rng.NextDouble() * 0.4;
            peckTime = 0;
            if (nibblesGround && rng.NextDouble() < 0.5)
                section.EmitMud(Mouth);
        }
        peckTime += dt;
        // A peck is a half-sine lunge of up to 4 px, out and back in 0.15 s.
        var lunge = peckTime < 0.15 ? 4 * Math.Sin(Math.PI * peckTime / 0.15) : 0;
        // Position is pinned to the goal plus the lunge along the pitch, so any drift from arrival
        // is dropped.
        Position = new Point(goal.X + Facing * Math.Cos(Pitch) * lunge, goal.Y + Math.Sin(Pitch) * lunge);
        stay -= dt;
        if (stay <= 0)
            Cruise();
    }

    private int nibbleFacing;
    private double nibblePitch;

    private void Cruise()
    {
        State = SectionFishState.Cruising;
        goal = AheadGoal();
    }

    /// <summary>
    /// A cruise destination roughly ahead, within the water; if ahead would leave the water, it
    /// lies behind instead.
    /// </summary>
    private Point AheadGoal()
    {
        var left = section.WaterLeft + 70;
        var right = section.WaterRight - 70;
        var ahead = 150 + rng.NextDouble() * 300;
        var x = Position.X + Facing * ahead;
        // If the spot ahead would leave the band 70 px inside the banks, the same distance behind
        // is used, clamped into the band.
        if (x < left || x > right)
            x = Math.Clamp(Position.X - Facing * ahead, left, right);
        var surface = 240.0;
        // Math.Max keeps the clamp bounds ordered where the ground is shallow, since Math.Clamp
        // throws when min > max.
        var ground = Math.Max(surface, section.GroundY(x) - 35);
        // The vertical wander is up to ±35% of the horizontal distance. A goal 200 px away can lie
        // up to 70 px higher or lower.
        var wander = (rng.NextDouble() * 2 - 1) * Math.Abs(x - Position.X) * 0.35;
        return new Point(x, Math.Clamp(Position.Y + wander, surface, ground));
    }

    /// <summary>
    /// Picks something to graze — a stone, a plant stem or the ground — and the spot in front of
    /// it to swim to.
    /// </summary>
    private void StartNibbling()
    {
        Point contact;
        var kind = rng.NextDouble();
        nibblesGround = false;
        // The split is stone 35%, stem 30%, ground the rest. An empty list falls through to the
        // next kind.
        if (kind < 0.35 && section.Stones.Count > 0)
        {
            var stone = section.Stones[rng.Next(section.Stones.Count)];
            // The contact point is on top of the stone, within half its X radius of centre, 2 px
            // into it.
            contact = new Point(stone.X + (rng.NextDouble() - 0.5) * stone.RadiusX, stone.Y - stone.RadiusY + 2);
            nibblePitch = PitchLimit;
        }
        else if (kind < 0.65 && section.Plants.Count > 0)
        {
            var joints = section.Plants[rng.Next(section.Plants.Count)].Joints;
            // The contact is a joint from about the middle third of the stem.
            contact = joints[joints.Length / 3 + rng.Next(Math.Max(1, joints.Length / 3))];
            nibblePitch = 0;
        }
        else
        {
            // Ground spots stay at least 80 px from either bank.
            var x = section.WaterLeft + 80 + rng.NextDouble() * (section.WaterRight - section.WaterLeft - 160);
            contact = new Point(x, section.GroundY(x) - 1);
            nibblePitch = 0.7;
            nibblesGround = true;
        }
        nibbleFacing = contact.X >= Position.X ? 1 : -1;
        // The goal sits one reach back from the contact along the grazing pitch, so Mouth lands on
        // it. For example, size 1 gives a reach of 28.5 px.
        var reach = NoseLength * Scale * Size;
        goal = new Point(contact.X - nibbleFacing * Math.Cos(nibblePitch) * reach, contact.Y - Math.Sin(nibblePitch) * reach);
        // If the goal is unreachable, the fish stays Cruising with a fresh goal ahead.
        if (goal.Y < 220 || goal.Y > section.GroundY(goal.X) - 8)
        {
            goal = AheadGoal();   // the stem reaches nearly to the surface here
            return;
        }
        arrived = false;
        stay = 4 + rng.NextDouble() * 6;
        peckTimer = 0.3;
        State = SectionFishState.Nibbling;
    }

    private void ChooseNext()
    {
        var roll = rng.NextDouble();
        // With stands present: 22% hide, 28% nibble, 50% cruise on. Without stands, nibbling takes
        // 50%.
        if (roll < 0.22 && section.Stands.Count > 0)          // take a stand of plants as a retreat
        {
            var stand = section.Stands[rng.Next(section.Stands.Count)];
            var x = stand.X + (rng.NextDouble() - 0.5) * stand.HalfWidth;
            var ground = section.GroundY(x);
            const double low = 255;   // the surface band, above the longest plants
            // The hide depth starts no higher than 255 and at most 200 px above the ground.
            var top = Math.Max(low, ground - 200);
            // The spot lies between that top and 40 px off the ground. Max(0) pins it to the top
            // where the water is shallow.
            goal = new Point(x, top + rng.NextDouble() * Math.Max(0, ground - 40 - top));
            arrived = false;
            stay = 6 + rng.NextDouble() * 8;
            State = SectionFishState.Hiding;
        }
        else if (roll < 0.5)
            StartNibbling();
        else
            goal = AheadGoal();
    }

    /// <summary>Startled by a jump: swim away along the section.</summary>
    public void Startle(Point from)
    {
        // A fish that is rising or airborne ignores startles.
        if (State == SectionFishState.Jumping || State == SectionFishState.Rising)
            return;
        // The fish flees away from the disturbance unless that would run it within 70 px of a
        // bank.
        var dir = Position.X >= from.X ? 1 : -1;
        var ahead = 260 + rng.NextDouble() * 120;
        if (Position.X + dir * ahead < section.WaterLeft + 70 ||
            Position.X + dir * ahead > section.WaterRight - 70)
            dir = -dir;
        goal = section.Clamped(new Point(Position.X + dir * ahead, Position.Y + (rng.NextDouble() - 0.5) * 60), TurnBehind);
        Facing = dir;
        // Setting turn to 1 cancels any turn in progress, because Facing is set directly.
        turn = 1;   // it already faces the way it is swimming
        fleeTime = 0;
        State = SectionFishState.Fleeing;
    }

    /// <summary>Rises to the surface to leap, aimed at the given midge if there is one.</summary>
    public void StartJump(Midge? aim)
    {
        // With no midge, the fish aims 80 px ahead.
        var target = aim != null ? aim.Position.X : Position.X + Facing * 80;
        var facing = aim == null ? Facing : target >= Position.X ? 1 : -1;
        var left = section.WaterLeft + TurnBehind;
        var right = section.WaterRight - TurnBehind;
        // It rises half a jump short of the target, so the midpoint of the leap lies under the
        // midge.
        var x = Math.Clamp(target - facing * JumpLength / 2, left, right);
        goal = new Point(x, 220);
        State = SectionFishState.Rising;
    }

    private void Leap()
    {
        var facing = Facing;
        var tx = Position.X + facing * JumpLength;
        // The turned-round leap is not checked again.
        if (tx < section.WaterLeft + 20 || tx > section.WaterRight - 20)
            facing = -facing;   // head back along the stream if the bank is too close
        Facing = facing;
        turn = 1;               // it leaves facing the way it leapt
        var from = new Point(Position.X, 197);
        var to = new Point(from.X + facing * JumpLength, 197);
        var nearest = section.NearestMidge(new Point((from.X + to.X) / 2, 155));
        // A higher midge gives a larger value, clamped to 30–95. A midge at Y 120 gives 81; with
        // no midge it is 45.
        var drop = nearest == null ? 45 : Math.Clamp(195 - nearest.Position.Y + 6, 30, 95);
        Jump = new FishJump(from, to, drop, Size * Scale, Body);
        caught = false;
        Jumped = true;
        State = SectionFishState.Jumping;
    }

    private bool caught;

    /// <summary>
    /// Grabs the nearest midge if it comes close during the leap; the fish carries on regardless,
    /// and once it lands it cruises on.
    /// </summary>
    private void Fly(double dt)
    {
        var jump = Jump;
        // At most one catch per leap; caught is reset in Leap.
        if (!caught)
        {
            var nearest = section.NearestMidge(jump.Position);
            if (nearest != null && (nearest.Position - jump.Position).Length < CatchDistance)
                caught = section.CatchMidge(nearest);
        }
        // True means the fish is still airborne.
        if (jump.Update(dt))
            return;
        Splashed = true;
        // The fish re-enters 8 px below the landing point, nose down.
        Position = new Point(jump.End.X, jump.End.Y + 8);
        Facing = jump.End.X >= jump.Start.X ? 1 : -1;
        Pitch = 0.5;
        Jump = null;
        Cruise();
    }

    /// <summary>
    /// Swims towards a target, turning around first when the goal is well behind and not yet
    /// close. Returns the distance to the target.
    /// </summary>
    private double SwimTowards(Point target, double speed, double pitchLimit, double dt)
    {
        var offset = target - Position;
        var distance = offset.Length;
        if (turn < 1)
            speed *= 0.3;   // mid-turn: claim no ground
        else if (offset.X * Facing < -TurnBehind && distance >= SettleDistance)
        {
            TurnTo(-Facing);
            speed *= 0.3;
        }
        // The pitch follows the slope to the target, limited to ±pitchLimit.
        var wanted = Math.Clamp(Math.Atan2(offset.Y, Math.Abs(offset.X) + 1), -pitchLimit, pitchLimit);
        Pitch += Math.Clamp(wanted - Pitch, -PitchRate * dt, PitchRate * dt);
        // The fish slows inside 60 px, down to 30% of speed.
        speed *= Math.Clamp(distance / 60, 0.3, 1);
        double x, y;
        if (distance < SettleDistance)
        {
            // Inside the settling radius the fish heads straight for the point, so nothing
            // drifts past the goal.
            var step = Math.Min(distance, speed * 0.6 * dt);
            x = Position.X + offset.X / Math.Max(distance, 1e-6) * step;
            y = Position.Y + offset.Y / Math.Max(distance, 1e-6) * step;
        }
        else
        {
            x = Position.X + Facing * Math.Cos(Pitch) * speed * dt;
            y = Position.Y + Math.Sin(Pitch) * speed * dt;
        }
        x = Math.Clamp(x, section.WaterLeft + TurnBehind, section.WaterRight - TurnBehind);
        const double top = 215;   // clear of the mirrored surface
        // Math.Max keeps the bounds ordered for Math.Clamp over shallow ground.
        var ground = Math.Max(top, section.GroundY(x) - 12);   // well off the ground
        Position = new Point(x, Math.Clamp(y, top, ground));
        TailPhase += dt * (3 + speed * 0.12);
        // This is the distance before the move.
        return distance;
    }

    private Point Mouth
    {
        get
        {
            var reach = NoseLength * Scale * Size;
            return new Point(Position.X + Facing * Math.Cos(Pitch) * reach, Position.Y + Math.Sin(Pitch) * reach);
        }
    }

    /// <summary>Turns on the spot: FacingScale goes 1 -> 0 -> -1 over the manoeuvre.</summary>
    private void TurnTo(int facing)
    {
        // Otherwise the turn restarts from the current side, even if one is already under way.
        if (facing == Facing)
            return;
        turn = 0;
        turnFrom = Facing;
        Facing = facing;
    }
}
