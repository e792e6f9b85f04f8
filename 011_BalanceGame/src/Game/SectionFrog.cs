/*
 * Animates a frog as a small state machine stepped once per frame by Update: Sitting, then Leaping
 * into the water, Swimming along a planned route, Climbing onto a new pad, and Sitting again.
 * While sitting it either runs its croak cycle or snaps its tongue at a midge, and a countdown
 * starts the next move to another pad. The flags Croaked, Plopped and Ribbit are cleared or
 * refreshed on every Update, so callers must read them after each step. Frogs of one section share
 * the pad list, and a pad that any frog sits on or is heading for is never chosen by another.
 */
using System.Windows;

namespace BalanceGame.Game;

/// <summary>
/// A frog of one pond section: it sits on a pad croaking and snapping at midges, and now and
/// then leaps into the water and swims over to another free pad to climb onto.
/// </summary>
internal sealed class SectionFrog
{
    public const double Scale = 3.3;
    private const double LeapDuration = 0.45;
    private const double LeapHeight = 24;
    private const double LeapLength = 50;
    private const double StrokeTime = 0.9;
    private const double TurnRate = 2;
    private const double TongueTime = 0.2;
    private const double TongueReach = 55;
    /// <summary>
    /// Seconds of swimming after which the wandering waypoints are dropped and the frog heads
    /// straight for its climb-out points.
    /// </summary>
    private const double LongestSwim = 40;

    private readonly Random rng;
    private readonly PondSection section;
    private readonly CroakCycle croak;
    /// <summary>Where on its pad the frog sits, as a fraction of the pad's size.</summary>
    private readonly double seat;
    /// <summary>
    /// Counts down only while the frog sits idle (not calling, not snapping); at zero it tries to
    /// move pads.
    /// </summary>
    private double switchTimer;
    private double snapTimer;
    private double stateTime;
    /// <summary>
    /// Phase of the swim stroke, 0 to 1, wrapping every StrokeTime seconds.
    /// </summary>
    private double stroke;
    private double tongueTime;
    /// <summary>
    /// Set once the tongue passes full stretch, so CatchMidge is called at most once per snap.
    /// </summary>
    private bool tongueOut;
    private Point leapFrom;
    private Point leapTo;
    private Point aimPoint;
    /// <summary>
    /// The pad being swum to; other frogs read it in TryStartSwitch so they do not pick the same
    /// pad.
    /// </summary>
    private SectionPad? target;
    private Midge? prey;
    private readonly List<Point> route = [];

    public SectionFrog(Random rng, PondSection section, SectionPad pad, double size, double voicePitch)
    {
        this.rng = rng;
        this.section = section;
        Pad = pad;
        Size = size;
        VoicePitch = voicePitch;
        Facing = rng.NextDouble() < 0.5 ? 1 : -1;
        croak = new CroakCycle(rng);
        switchTimer = 30 + rng.NextDouble() * 30;
        snapTimer = 5 + rng.NextDouble() * 8;
        // Between -0.2 and 0.2 of the pad size; on a pad of size 40 the frog sits up to 8 left or
        // right of its centre.
        seat = (rng.NextDouble() - 0.5) * 0.4;
        Position = SeatPoint(pad);
    }

    public SectionPad Pad { get; private set; }
    public double Size { get; }
    public double VoicePitch { get; }
    public int Facing { get; private set; }
    public SectionFrogState State { get; private set; }
    public Point Position { get; private set; }
    public double Heading { get; private set; }
    public double Kick { get; private set; }
    /// <summary>
    /// The throat only swells while sitting; in any other state it reads 0.
    /// </summary>
    public double Inflation => State != SectionFrogState.Sitting ? 0 : croak.Inflation;
    public bool Croaked { get; private set; }
    public bool Ribbit => croak.Ribbit;
    public bool Plopped { get; private set; }
    public double Tongue { get; private set; }
    public Point TongueTip { get; private set; }
    public bool HoldsPrey { get; private set; }

    /// <summary>
    /// The mouth offset grows with Scale times Size and flips with Facing.
    /// </summary>
    public Point Mouth => new(Position.X + Facing * Scale * Size * 8.9, Position.Y - Scale * Size * 6.4);

    /// <summary>Whether a point lies on the sitting frog's body.</summary>
    public bool Covers(Point p) =>
        State == SectionFrogState.Sitting &&
        Math.Abs(p.X - Position.X) < 36.3 * Size &&
        p.Y < Position.Y + 2 &&
        p.Y > Position.Y - 49.5 * Size;

    /// <summary>Startled: a sitting frog that is not snapping leaps off to another pad.</summary>
    public void Startle()
    {
        // Ignored during a snap, so a startled frog never leaves with its tongue out.
        if (State == SectionFrogState.Sitting && prey == null)
            TryStartSwitch();
    }

    public void Update(double dt)
    {
        Croaked = Plopped = false;
        stateTime += dt;
        switch (State)
        {
            case SectionFrogState.Sitting:
                // The frog is re-seated every frame, so it follows its pad.
                Position = SeatPoint(Pad);
                // A snap in progress takes over the frame: no croaking, turning or switch
                // countdown.
                if (prey != null)
                {
                    UpdateTongue(dt);
                    break;
                }
                croak.Update(dt);
                Croaked = croak.Croaked;
                if (croak.SeriesEnded && rng.NextDouble() < 0.3)
                    Facing = -Facing;
                // TryStartSnap runs its own timer only when not calling, and a successful snap
                // also skips this frame's switch countdown.
                if (!croak.Calling && !TryStartSnap(dt))
                {
                    switchTimer -= dt;
                    if (switchTimer <= 0)
                        TryStartSwitch();
                }
                break;
            case SectionFrogState.Leaping:
                if (stateTime >= LeapDuration)
                {
                    State = SectionFrogState.Swimming;
                    stateTime = 0;
                    // The swim starts in the recovery part of the stroke, so the first kick comes
                    // shortly after landing.
                    stroke = 0.6;
                    Position = leapTo;
                    Plopped = true;
                    section.AddBubbles(new Point(leapTo.X, leapTo.Y + 12), 4);
                    break;
                }
                Leap(leapFrom, leapTo, stateTime / LeapDuration);
                break;
            case SectionFrogState.Swimming:
                Swim(dt);
                break;
            case SectionFrogState.Climbing:
                // Recomputed each frame so the climb ends on the pad's current seat.
                var seatPoint = SeatPoint(target!);
                if (stateTime >= LeapDuration)
                {
                    State = SectionFrogState.Sitting;
                    Pad = target!;
                    target = null;
                    Position = seatPoint;
                    Kick = 0;
                    croak.Rest();
                    // A fresh 45 to 90 second stay before the next move.
                    switchTimer = 45 + rng.NextDouble() * 45;
                    break;
                }
                Leap(leapFrom, seatPoint, stateTime / LeapDuration);
                break;
        }
    }

    /// <summary>Once the snap timer runs out, aims the tongue at the nearest midge in front within reach.</summary>
    private bool TryStartSnap(double dt)
    {
        snapTimer -= dt;
        if (snapTimer > 0)
            return false;
        var mouth = Mouth;
        Midge? nearest = null;
        var nearestDistance = TongueReach;
        foreach (var midge in section.Midges)
        {
            var offset = midge.Position - mouth;
            // Midges must be at least 5 ahead of the mouth in the facing direction and no more
            // than 15 below it.
            if (offset.X * Facing < 5 || offset.Y > 15)
                continue;
            var distance = offset.Length;
            if (distance < nearestDistance)
            {
                nearest = midge;
                nearestDistance = distance;
            }
        }
        if (nearest == null)
        {
            // With nothing in reach the frog looks again in 0.3 seconds instead of waiting a full
            // snap interval.
            snapTimer = 0.3;
            return false;
        }
        prey = nearest;
        tongueTime = 0;
        tongueOut = false;
        HoldsPrey = false;
        return true;
    }

    /// <summary>The tongue follows the midge on the way out and catches it at full stretch.</summary>
    private void UpdateTongue(double dt)
    {
        tongueTime += dt;
        var t = tongueTime / TongueTime;
        // After TongueTime (0.2 s) the snap ends and the next one waits 8 to 16 seconds.
        if (t >= 1)
        {
            prey = null;
            HoldsPrey = false;
            Tongue = 0;
            snapTimer = 8 + rng.NextDouble() * 8;
            return;
        }
        // For the first half the tongue tracks the moving midge; after that the aim is frozen.
        if (t < 0.5)
            aimPoint = prey!.Position;
        else if (!tongueOut)
        {
            tongueOut = true;
            // HoldsPrey is whatever CatchMidge reports, since the midge may already be gone.
            HoldsPrey = section.CatchMidge(prey!);
        }
        // Extension rises 0 to 1 at t = 0.5 and back to 0, e.g. t = 0.25 gives about 0.71 of the
        // way to the aim point.
        Tongue = Math.Sin(Math.PI * t);
        var mouth = Mouth;
        TongueTip = mouth + (aimPoint - mouth) * Tongue;
    }

    /// <summary>Picks a free pad and leaps into the water, away from the nearer bank.</summary>
    private void TryStartSwitch()
    {
        // A pad counts as free only if no frog sits on it or targets it; with none free the frog
        // retries in 10 seconds.
        var free = section.Pads.Where(p => p != Pad && !section.Frogs.Any(f => f.Pad == p || f.target == p)).ToList();
        if (free.Count == 0)
        {
            switchTimer = 10;
            return;
        }
        var dir = Facing;
        var landX = Position.X + dir * LeapLength;
        // The landing spot flips to the other side only when it would fall within 30 of a water
        // edge.
        if (landX < section.WaterLeft + 30 || landX > section.WaterRight - 30)
        {
            dir = -dir;
            landX = Position.X + dir * LeapLength;
        }
        target = free[rng.Next(free.Count)];
        Facing = dir;
        leapFrom = Position;
        leapTo = new Point(landX, 201);
        State = SectionFrogState.Leaping;
        stateTime = 0;
        PlanRoute();
    }

    /// <summary>A few wandering waypoints under the water, then up beside the target pad.</summary>
    private void PlanRoute()
    {
        route.Clear();
        var left = section.WaterLeft + 60;
        var right = section.WaterRight - 60;
        // One to three random waypoints.
        var count = 1 + rng.Next(3);
        for (var i = 0; i < count; i++)
        {
            var x = left + rng.NextDouble() * (right - left);
            var floor = section.GroundY(x) - 40;
            var top = 255.0;
            // Where the ground is too shallow for the 255-to-floor band, the waypoint sits midway
            // between surface and ground.
            var y = floor > top ? top + rng.NextDouble() * (floor - top) : (PondSection.Surface + section.GroundY(x)) / 2;
            route.Add(new Point(x, y));
        }
        // Surfaces on the side of the pad nearer the last waypoint, Size + 20 from its centre,
        // rising to 240 then 203.
        var side = target!.X > route[^1].X ? -1 : 1;
        var climbX = target.X + side * (target.Size + 20);
        route.Add(new Point(climbX, 240));
        route.Add(new Point(climbX, 203));
    }

    private void Swim(double dt)
    {
        // Keeps only the last two points, the climb-out pair that PlanRoute always appends.
        if (stateTime > LongestSwim && route.Count > 2)
            route.RemoveRange(0, route.Count - 2);
        stroke += dt / StrokeTime;
        if (stroke >= 1)
            stroke--;
        double speed;
        // Kick phase: speed climbs from 30 to 180; the glide then decays from 180 to about 26 at
        // 0.6, and recovery holds 15 while the legs draw up.
        if (stroke < 0.15)
        {
            Kick = 1 - stroke / 0.15;
            speed = 30 + 150 * stroke / 0.15;
        }
        else if (stroke < 0.6)
        {
            Kick = 0;
            speed = 15 + 165 * Math.Exp(-(stroke - 0.15) * 6);
        }
        else
        {
            Kick = (stroke - 0.6) / 0.4;
            speed = 15;
        }
        var waypoint = route[0];
        // Slows down to 30% near a waypoint, reaching full speed beyond 50 away.
        speed *= Math.Clamp((waypoint - Position).Length / 50, 0.3, 1);
        // IEEERemainder wraps the heading error into -pi..pi so the frog turns the short way, at
        // most TurnRate radians per second.
        var turn = Math.IEEERemainder(Math.Atan2(waypoint.Y - Position.Y, waypoint.X - Position.X) - Heading, Math.PI * 2);
        Heading += Math.Clamp(turn, -TurnRate * dt, TurnRate * dt);
        var x = Position.X + Math.Cos(Heading) * speed * dt;
        var y = Position.Y + Math.Sin(Heading) * speed * dt;
        // Stays below 203 and at least 12 above the ground, unless that leaves no room.
        Position = new Point(x, Math.Clamp(y, 203, Math.Max(203, section.GroundY(x) - 12)));
        // A waypoint counts as reached within 18.
        if ((waypoint - Position).Length > 18)
            return;
        route.RemoveAt(0);
        if (route.Count > 0)
            return;
        State = SectionFrogState.Climbing;
        stateTime = 0;
        // The climb starts just at the surface and makes a second plop.
        leapFrom = new Point(Position.X, 199);
        Position = leapFrom;
        Facing = target!.X >= Position.X ? 1 : -1;
        Plopped = true;
    }

    private void Leap(Point from, Point to, double t)
    {
        // A parabola over the straight line: at t = 0.5 the frog is 4 * 24 * 0.25 = 24 above it.
        Position = new Point(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t - 4 * LeapHeight * t * (1 - t));
        // Heading follows the arc's slope, the derivative of the position above with respect to t.
        Heading = Math.Atan2(to.Y - from.Y - 4 * LeapHeight * (1 - 2 * t), to.X - from.X);
        Kick = 0;
    }

    private Point SeatPoint(SectionPad pad) => new(pad.X + seat * pad.Size, pad.Y - 1.5);
}
