using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace BalanceGame.Game
{
    /// The pond in the meadow: an ellipse with three harmonics added to its rim,
    /// holding lily pads, frogs, ripples and the occasional jumping fish.
    internal sealed class Pond : IDrinkingWater
    {
        /// <summary>
        /// Pause between fish jumps, in seconds.
        /// </summary>
        private const double FishPauseMin = 6, FishPauseMax = 14;
        private readonly Random rng;
        private readonly double[] amplitude = new double[3];
        private readonly double[] phase = new double[3];
        /// <summary>
        /// The first ambient ripple comes after one second.
        /// </summary>
        private double fishTimer, rippleTimer = 1.0;

        public List<LilyPad> LilyPads { get; } = [];
        public List<Ripple> Ripples { get; } = [];
        public List<Frog> Frogs { get; } = [];

        /// Koi orange and silver.
        private static readonly Color[] FishBodies =
        [
            Color.FromRgb(232, 134, 42),   // koi orange
            Color.FromRgb(184, 196, 204),  // silver
        ];
        public static IReadOnlyList<Color> FishColors => FishBodies;

        public Pond(Random rng)
        {
            this.rng = rng;
            // RadiusX 240..330 px, RadiusY 32..38 px.
            RadiusX = 240 + rng.NextDouble() * 90;
            RadiusY = 32 + rng.NextDouble() * 6;
            // Keeps a margin of RadiusX·1.2 + 20 px on each side of a 1280 px width. With RadiusX
            // 300, the centre falls in 380..900.
            Center = new(
                RadiusX * 1.2 + 20 + rng.NextDouble() * (1280 - 2 * (RadiusX * 1.2 + 20)),
                650 + rng.NextDouble() * 5);

            // Rim harmonics, each order weaker than the one before.
            for (int k = 0; k < amplitude.Length; k++)
            {
                // Amplitudes reach at most 0.09, 0.065 and 0.04. The rim factor stays within about
                // 0.805..1.195, so any normalised radius under 0.7 is always in the water.
                amplitude[k] = (0.09 - 0.025 * k) * rng.NextDouble();
                phase[k] = rng.NextDouble() * Math.PI * 2;
            }

            // Sparse and scattered, like a real pond rather than a planted bed:
            // 5-9 pads, none too close to another.
            int target = 5 + rng.Next(5);
            for (int tries = 0; tries < 100 && LilyPads.Count < target; tries++)
            {
                double angle = rng.NextDouble() * Math.PI * 2;
                // The square root spreads pads evenly by area over a disc of radius 0.65.
                double r = Math.Sqrt(rng.NextDouble()) * 0.65;
                double u = Math.Cos(angle) * r, v = Math.Sin(angle) * r;
                // A pad is rejected only when it lies within 26 px across and 10 px down of
                // another. With 100 attempts, fewer than the target count can result.
                if (LilyPads.Any(p => Math.Abs(p.U - u) * RadiusX < 26 && Math.Abs(p.V - v) * RadiusY < 10))
                    continue;
                LilyPads.Add(new(rng, u, v));
            }

            // The first fish comes after 3 to 8 s.
            fishTimer = 3 + rng.NextDouble() * 5;

            // Two frogs, on the largest pads without a flower first; the second
            // is smaller and higher-voiced.
            List<LilyPad> callers = [.. LilyPads.OrderBy(p => p.HasFlower).ThenByDescending(p => p.Size).Take(2)];
            // min(2, pad count) frogs: the first has size 1.0 and pitch 1.0, the second size 0.88
            // and pitch 1.18.
            for (int frog = 0; frog < callers.Count; frog++)
                Frogs.Add(new(rng, this, callers[frog],
                    frog == 0 ? 1.0 : 0.88, frog == 0 ? 1.0 : 1.18));
        }

        public Point Center { get; }
        public double RadiusX { get; }
        public double RadiusY { get; }

        /// At most one fish at a time.
        public FishJump? Fish { get; private set; }
        public double Time { get; private set; }

        /// Events for the sound layer: croaks at the frog's position, plops at
        /// either end of a hop, and the start and landing of a fish's jump.
        public event Action<Point, double, bool>? FrogCroaked;
        public event Action<Point>? FrogPlopped;
        public event Action<Point, double>? FishJumped;
        public event Action<Point, double>? FishSplashed;

        /// Below the lowest point the rim can reach.
        public double Bottom => Center.Y + RadiusY * 1.25;

        /// Rim shape at a parametric angle: 1 plus three harmonics.
        public double Outline(double angle)
        {
            double outline = 1;
            for (int k = 0; k < amplitude.Length; k++)
                outline += amplitude[k] * Math.Sin((k + 2) * angle + phase[k]);
            return outline;
        }

        /// A point on the rim at the given angle, scaled from the centre.
        public Point EdgePoint(double angle, double scale = 1) =>
            new(Center.X + Math.Cos(angle) * RadiusX * Outline(angle) * scale,
                Center.Y + Math.Sin(angle) * RadiusY * Outline(angle) * scale);

        /// <summary>
        /// Plain ellipse coordinates that ignore the rim harmonics.
        /// </summary>
        public Point PointAt(double u, double v) => new(Center.X + u * RadiusX, Center.Y + v * RadiusY);

        /// A positive inset keeps the point off the rim; a negative one allows a
        /// margin outside it.
        public bool Contains(Point p, double inset = 0)
        {
            double ex = (p.X - Center.X) / RadiusX, ey = (p.Y - Center.Y) / RadiusY;
            // The inset is in normalised radius units, so 0.1 is a tenth of the way in from the
            // rim.
            return Math.Sqrt(ex * ex + ey * ey) < Outline(Math.Atan2(ey, ex)) - inset;
        }

        /// <summary>
        /// The interface test uses no inset.
        /// </summary>
        bool IDrinkingWater.Contains(Point p) => Contains(p);
        public void AddRipple(Point at, double maxRadius) => Ripples.Add(new(at, maxRadius));

        /// Advances the pads, the frogs, the ripples and the fish.
        public void Update(double dt, double wind)
        {
            Time += dt;

            // Pads move first, so the frogs place themselves on this tick's pad positions.
            foreach (LilyPad pad in LilyPads) pad.Update(dt, wind);
            foreach (Frog frog in Frogs)
            {
                frog.Update(dt, Time);
                // The flags hold for one tick only, so each croak or plop raises its event once.
                if (frog.Croaked) FrogCroaked?.Invoke(frog.Position, frog.VoicePitch, frog.Ribbit);
                if (frog.Plopped) FrogPlopped?.Invoke(frog.Position);
            }

            // Walks backwards so RemoveAt does not skip the next ripple.
            for (int i = Ripples.Count - 1; i >= 0; i--)
                if (!Ripples[i].Update(dt)) Ripples.RemoveAt(i);
            rippleTimer -= dt;
            if (rippleTimer <= 0)
            {
                // An ambient ripple every 1.5 to 4.5 s, up to 12 px wide, within 0.7 of the
                // radius.
                rippleTimer = 1.5 + rng.NextDouble() * 3;
                double angle = rng.NextDouble() * Math.PI * 2;
                double rr = rng.NextDouble() * 0.7;
                AddRipple(PointAt(Math.Cos(angle) * rr, Math.Sin(angle) * rr),
                    6 + rng.NextDouble() * 6);
            }

            // One fish at a time, after a pause.
            if (Fish is null)
            {
                fishTimer -= dt;
                if (fishTimer <= 0) StartFish();
                // Returns early, so code added below runs only while a fish is in the air.
                return;
            }
            if (Fish.Update(dt)) return;

            // The splash is reported where the fish lands, sized by the fish.
            FishSplashed?.Invoke(Fish.End, Fish.Size);
            // Two rings at 24 and 12 px per unit of fish size.
            AddRipple(Fish.End, 24 * Fish.Size);
            AddRipple(Fish.End, 12 * Fish.Size);
            Fish = null;
            fishTimer = FishPauseMin + rng.NextDouble() * (FishPauseMax - FishPauseMin);
        }

        /// Starts a jump toward either side; if neither landing point is in the
        /// water, tries again shortly.
        private void StartFish()
        {
            // Jumps start within 0.55 of the radius.
            double angle = rng.NextDouble() * Math.PI * 2, radius = Math.Sqrt(rng.NextDouble()) * 0.55;
            Point start = PointAt(Math.Cos(angle) * radius, Math.Sin(angle) * radius);
            double distance = 40 + rng.NextDouble() * 30;
            int direction = rng.NextDouble() < 0.5 ? 1 : -1;
            Point end = new(start.X + direction * distance, start.Y + (rng.NextDouble() - 0.5) * 6);
            // If the first landing point is not at least 0.2 inside the rim, the jump is mirrored.
            if (!Contains(end, 0.2)) end = new(start.X - direction * distance, end.Y);
            // Neither side fits: try again in half a second, with no event raised.
            if (!Contains(end, 0.2)) { fishTimer = 0.5; return; }
            double size = 0.8 + rng.NextDouble() * 0.4;
            // Jump height 35..60 px, size 0.8..1.2.
            Fish = new(start, end, 35 + rng.NextDouble() * 25, size, FishBodies[rng.Next(FishBodies.Length)]);
            FishJumped?.Invoke(start, size);
            AddRipple(start, 14 * size);
        }
    }

    /// A lily pad at normalised pond coordinates, sometimes with a flower.
    internal sealed class LilyPad
    {
        private static readonly Color[] FlowerColors =
        [
            Color.FromRgb(244, 182, 200),  // pink
            Color.FromRgb(255, 255, 255),  // white
        ];

        private readonly double bobPhase;

        public LilyPad(Random rng, double u, double v)
        {
            U = u;
            V = v;
            // Pads 9..15 px; 40% carry a flower.
            Size = 9 + rng.NextDouble() * 6;
            Rotation = rng.NextDouble() * 360;
            HasFlower = rng.NextDouble() < 0.4;
            FlowerColor = FlowerColors[rng.Next(FlowerColors.Length)];
            bobPhase = rng.NextDouble() * Math.PI * 2;
        }

        public double U { get; private set; }
        public double V { get; }
        public double Size { get; }
        public double Rotation { get; private set; }
        public bool HasFlower { get; }
        public Color FlowerColor { get; }

        /// Barely-perceptible waterline motion around wherever the pad started.
        public double Bob(double time) => Math.Sin(time * 1.1 + bobPhase) * 0.6;

        /// The wind carries the pads, small and slow by nature, up to about a
        /// pixel a second at full input; keeping the travel inside the rim is
        /// what keeps them in the water.
        public void Update(double dt, double wind)
        {
            // Keeps U on the chord of the radius-0.7 circle at this V. Max guards against a
            // negative root when |V| exceeds 0.7. At 0.004 per second and RadiusX 250, full wind
            // moves a pad 1 px/s.
            U = Math.Clamp(U + wind * 0.004 * dt, -Math.Sqrt(Math.Max(0, 0.49 - V * V)), Math.Sqrt(Math.Max(0, 0.49 - V * V)));
            // Turns at up to 2 degrees a second at full wind.
            Rotation += wind * 2 * dt;
        }
    }

    /// A frog on a lily pad: it calls, and now and then dives, swims under the
    /// surface and climbs onto another free pad.
    internal sealed class Frog
    {
        /// <summary>
        /// Hop length in seconds; WaterOffset is px per unit of frog size.
        /// </summary>
        private const double HopDuration = 0.35, HopHeight = 12, WaterOffset = 16;

        private readonly Random rng;
        private readonly Pond pond;
        private readonly CroakCycle croak;
        private double switchTimer, stateTime, submergedDuration, trailTimer;
        private Point hopFrom, hopTo;
        private LilyPad? target;

        public Frog(Random rng, Pond pond, LilyPad pad, double size, double voicePitch)
        {
            this.rng = rng;
            this.pond = pond;
            Pad = pad;
            Size = size;
            VoicePitch = voicePitch;
            Facing = rng.NextDouble() < 0.5 ? 1 : -1;
            croak = new(rng);
            // First pad switch after 25 to 60 s.
            switchTimer = 25 + rng.NextDouble() * 35;
            Position = PadPoint(pad, 0);
        }

        public LilyPad Pad { get; private set; }
        public double Size { get; }
        public double VoicePitch { get; }
        public int Facing { get; private set; }
        public FrogState State { get; private set; } = FrogState.Sitting;
        public Point Position { get; private set; }
        public bool Visible => State != FrogState.Submerged;

        /// How far the vocal sac is swollen, taken from the croak cycle.
        public double Inflation { get; private set; }
        public bool Croaked { get; private set; }
        public bool Ribbit => croak.Ribbit;

        /// Set on the tick the frog enters or leaves the water.
        public bool Plopped { get; private set; }

        public void Update(double dt, double time)
        {
            // Cleared every tick, so each flag marks a single tick.
            Croaked = Plopped = false;
            switch (State)
            {
                case FrogState.Sitting:
                    Position = PadPoint(Pad, time);
                    croak.Update(dt);
                    Croaked = croak.Croaked;
                    Inflation = croak.Inflation;
                    // After each series of calls, a 30% chance of turning round.
                    if (croak.SeriesEnded && rng.NextDouble() < 0.3) Facing = -Facing;
                    // The countdown pauses while calling, so a frog never dives mid-call.
                    if (!croak.Calling && (switchTimer -= dt) <= 0) TryStartSwitch(time);
                    break;

                case FrogState.Diving:
                    // The arc rises 48·t·(1−t), which peaks at 12 px halfway through the hop.
                    if ((stateTime += dt) >= HopDuration)
                    {
                        State = FrogState.Submerged;
                        stateTime = 0;
                        Position = hopTo;
                        Plopped = true;
                        pond.AddRipple(hopTo, 10 * Size);
                    }
                    else Position = Arc(hopFrom, hopTo, stateTime / HopDuration);
                    break;

                case FrogState.Submerged:
                    stateTime += dt;
                    // He swims under the surface toward the target pad, leaving
                    // a trail of small ripples.
                    Point under = EmergePoint(time);
                    // The surfacing point is taken each tick, since the target pad bobs and
                    // drifts.
                    if ((trailTimer -= dt) <= 0)
                    {
                        trailTimer = 0.6 + rng.NextDouble() * 0.3;
                        // Trail ripples follow the straight line from the dive point toward the
                        // surfacing point, in proportion to the time gone.
                        double k = Math.Min(1, stateTime / submergedDuration);
                        pond.AddRipple(new(hopTo.X + (under.X - hopTo.X) * k, hopTo.Y + (under.Y - hopTo.Y) * k), 4);
                    }
                    if (stateTime >= submergedDuration)
                    {
                        State = FrogState.Emerging;
                        stateTime = 0;
                        hopFrom = under;
                        Position = under;
                        Plopped = true;
                        pond.AddRipple(under, 8 * Size);
                    }
                    break;

                case FrogState.Emerging:
                    stateTime += dt;
                    // Target is set when a switch starts and cleared only on landing, so it is
                    // never null here.
                    Point onPad = PadPoint(target!, time);
                    if (stateTime >= HopDuration)
                    {
                        State = FrogState.Sitting;
                        Pad = target!;
                        target = null;
                        Position = onPad;
                        croak.Rest();
                        switchTimer = 25 + rng.NextDouble() * 35;
                    }
                    else Position = Arc(hopFrom, onPad, stateTime / HopDuration);
                    break;
            }
        }

        /// Picks a pad no frog sits on or heads for, and dives off the side of
        /// his pad that is in the water; otherwise tries again in ten seconds.
        private void TryStartSwitch(double time)
        {
            // Excludes every pad a frog sits on or is heading for, his own included.
            List<LilyPad> candidates = [.. pond.LilyPads.Where(p =>
                p != Pad && !pond.Frogs.Any(f => f.Pad == p || f.target == p))];
            Point on = PadPoint(Pad, time);
            int direction = rng.NextDouble() < 0.5 ? 1 : -1;
            Point water = new(on.X + direction * WaterOffset * Size, on.Y + 3);

            // If the first side is not in the water, try the other one.
            if (!pond.Contains(water, 0.1))
            {
                direction = -direction;
                water = new(on.X + direction * WaterOffset * Size, on.Y + 3);
            }
            // No free pad, or no water on the chosen side: try again in ten seconds.
            if (candidates.Count == 0 || !pond.Contains(water, 0.05)) { switchTimer = 10; return; }

            target = candidates[rng.Next(candidates.Count)];
            Facing = direction;
            hopFrom = on;
            hopTo = water;
            State = FrogState.Diving;
            stateTime = 0;
            Inflation = 0;
            // Underwater for 1.5 to 4 s, with the first trail ripple 0.4 s in.
            submergedDuration = 1.5 + rng.NextDouble() * 2.5;
            trailTimer = 0.4;
        }

        /// He surfaces beside the target pad on the side facing where he dove,
        /// or at the pad itself if that spot is not in the water.
        private Point EmergePoint(double time)
        {
            Point padAt = PadPoint(target!, time);
            // He surfaces on the side of the pad nearer his dive point, facing the pad.
            int side = padAt.X >= hopTo.X ? 1 : -1;
            Point point = new(padAt.X - side * WaterOffset * Size, padAt.Y + 3);
            Facing = side;
            return pond.Contains(point, 0.05) ? point : padAt;
        }

        private Point PadPoint(LilyPad pad, double time)
        {
            Point point = pond.PointAt(pad.U, pad.V);
            // The bob moves ±0.6 px around a point half a pixel above the pad centre.
            point.Y += pad.Bob(time) - 0.5;
            return point;
        }

        private static Point Arc(Point from, Point to, double t) =>
            new(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t - 48 * t * (1 - t));
    }

    /// One ring: starts small, grows and fades over its lifetime.
    internal sealed class Ripple(Point at, double maxRadius)
    {
        private const double Lifetime = 1.6;

        public Point Position { get; } = at;
        public double MaxRadius { get; } = maxRadius;
        public double Age { get; private set; }

        /// <summary>
        /// The 0.6 power makes rings grow fast at first: at half their life they are 0.66 of full
        /// size.
        /// </summary>
        public double Radius => MaxRadius * Math.Pow(Age / Lifetime, 0.6);
        public double Opacity => Math.Clamp(1 - Age / Lifetime, 0, 1);

        /// <summary>
        /// False once the ring is 1.6 s old.
        /// </summary>
        public bool Update(double dt) => (Age += dt) < Lifetime;
    }

    /// A fish's parabolic jump from one point of the water to another.
    internal sealed class FishJump
    {
        private const double Duration = 0.9;
        private readonly double height;
        private double t;

        public FishJump(Point start, Point end, double height, double size, Color body)
        {
            Start = start;
            End = end;
            this.height = height;
            Size = size;
            Body = body;
        }

        public Point Start { get; }
        public Point End { get; }
        public double Size { get; }
        public Color Body { get; }
        /// <summary>
        /// 4·h·t·(1−t) peaks at exactly h when t is 0.5.
        /// </summary>
        public Point Position => new(
            Start.X + (End.X - Start.X) * t,
            Start.Y + (End.Y - Start.Y) * t - 4 * height * t * (1 - t));

        /// Velocity direction at the current point.
        public double Angle
        {
            get
            {
                double dx = End.X - Start.X;
                // Slope of the path in degrees; the sign of dx carries the direction of the jump.
                return Math.Atan2(End.Y - Start.Y - 4 * height * (1 - 2 * t), dx) * 180 / Math.PI;
            }
        }

        public bool Update(double dt)
        {
            // The jump lasts 0.9 s.
            t += dt / Duration;
            return t < 1;
        }
    }
}
