/*
 * Builds one close-up pond scene and runs it frame by frame. The constructor draws a random basin
 * profile from rng and finds the open-water span where the bottom drops below the waterline. It
 * then lays out stones, plants, pads, frogs, small animals, flowers, fish, midges, light beams and
 * specks against that profile. Update moves everything on by dt, starts timed happenings (fish
 * jumps, mud bubble trains, visitors, insects, sun changes) and raises events for listeners. Many
 * creatures are given this section, and its public helpers supply the basin shape and shared
 * effects. Placement order matters: stones and plants come before snails, and pads come before
 * frogs.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BalanceGame.Game;

/// <summary>
/// A close-up section of the pond: a clay pool filling the whole window, with its frogs,
/// fish, small animals, midges and bubbles, and visitors along the bank above.
/// </summary>
internal sealed class PondSection : IDrinkingWater
{
    /// <summary>The waterline, in pixels.</summary>
    public const double Surface = 195;
    /// <summary>Top of the bank the sheep walk on, just above the waterline.</summary>
    public const double BankTop = 180;
    /// <summary>
    /// Viewport width; with an 8 px step the ground table holds 1280 / 8 + 1 = 161 samples,
    /// covering both ends.
    /// </summary>
    private const double Width = 1280;
    private const double SampleStep = 8;
    private static readonly Color SplashColor = Color.FromRgb(0xC8, 0xEC, 0xFF);
    private static readonly Color MudColor = Color.FromRgb(0x7A, 0x64, 0x50);

    /// <summary>
    /// Caps the ground depth: deepest reaches at most 665, so this only cuts in when the bottom
    /// ripples push past it.
    /// </summary>
    private const double DeepestBottom = 665;
    private const int BeamCount = 5;
    private const int SpeckCount = 70;

    private readonly Random rng;
    /// <summary>
    /// Bottom y for each sample step, with y growing downward; read only through GroundY's
    /// interpolation.
    /// </summary>
    private readonly double[] ground;
    /// <summary>
    /// Set once in the constructor to a value between -0.35 and -0.2, and exposed as BeamTilt.
    /// </summary>
    private readonly double tilt;

    /// <summary>Time to the next bubble of a mud train, how many are left in it, and where it rises.</summary>
    private double trainTimer;
    private int trainLeft;
    private Point trainSource;
    /// <summary>Keeps many bursting bubbles from all sounding at once.</summary>
    private double blubPause;

    /// <summary>
    /// Stays null until PlaceSmallAnimals runs, which is why Update calls it with ?.
    /// </summary>
    private TadpoleSchool school;

    /// <summary>
    /// The wind from the last Update; SurfaceY reads it to size its waves.
    /// </summary>
    private double wind;
    private double sunTarget = 1;
    private double sunTimer = 6;
    /// <summary>
    /// The first fish jump is tried 12 s in; after that SendFishUp sets the delay.
    /// </summary>
    private double jumpTimer = 12;
    private double mudBubbleTimer = 4;
    private double visitorTimer = 20;
    private double beeTimer = 6;
    private double butterflyTimer = 10;

    public List<Stone> Stones { get; } = new List<Stone>();
    public List<WaterPlant> Plants { get; } = new List<WaterPlant>();
    public List<PlantStand> Stands { get; } = new List<PlantStand>();
    public List<SectionPad> Pads { get; } = new List<SectionPad>();
    public List<SectionFrog> Frogs { get; } = new List<SectionFrog>();
    public List<SectionFish> Fish { get; } = new List<SectionFish>();
    public List<DivingBeetle> Beetles { get; } = new List<DivingBeetle>();
    public List<Tadpole> Tadpoles { get; } = new List<Tadpole>();
    public List<WaterSnail> Snails { get; } = new List<WaterSnail>();
    public List<MeadowFlower> Flowers { get; } = new List<MeadowFlower>();
    public List<Bumblebee> Bees { get; } = new List<Bumblebee>();
    public List<Butterfly> Butterflies { get; } = new List<Butterfly>();
    public List<Bunny> Bunnies { get; } = new List<Bunny>();

    /// <summary>The herd passing along the bank above, rarely, like in the tank.</summary>
    public List<Sheep> Flock { get; } = new List<Sheep>();
    public List<Ripple> Ripples { get; } = new List<Ripple>();

    /// <summary>Mud stirred up from the bottom.</summary>
    public List<Particle> MudPuffs { get; } = new List<Particle>();
    public List<MidgeSwarm> Swarms { get; } = new List<MidgeSwarm>();
    public List<Midge> Midges { get; } = new List<Midge>();
    public List<RisingBubble> Bubbles { get; } = new List<RisingBubble>();
    public List<Particle> Splashes { get; } = new List<Particle>();
    public List<LightBeam> Beams { get; } = new List<LightBeam>();

    public double SunLevel { get; private set; } = 1;

    public PondSection(Random rng, Pond pond)
    {
        this.rng = rng;

        // LeftBank falls between 140 and 200, and RightBank between 1080 and 1140.
        LeftBank = 140 + rng.NextDouble() * 60;
        RightBank = Width - (140 + rng.NextDouble() * 60);
        // Basin depth before capping is 600 to 665; center puts the deepest point between 42.5%
        // and 57.5% of the bank span.
        var deepest = 600 + rng.NextDouble() * 65;
        var center = 0.5 + (rng.NextDouble() - 0.5) * 0.15;
        // Exponent of the depth curve: 3.5 to 4.5 gives a flat bottom with steep sides near the
        // banks.
        var closeness = 3.5 + rng.NextDouble();
        var jitterA = rng.NextDouble() * Math.PI * 2;
        var jitterB = rng.NextDouble() * Math.PI * 2;
        ground = new double[(int)(Width / SampleStep) + 1];
        for (var i = 0; i < ground.Length; i++)
        {
            var x = i * SampleStep;
            // Outside the banks the ground sits flat at BankTop, above the waterline.
            if (x <= LeftBank || x >= RightBank)
            {
                ground[i] = BankTop;
                continue;
            }
            var t = (x - LeftBank) / (RightBank - LeftBank);
            // e is the distance from the deepest point scaled to 0..1 on each side. For example,
            // with center 0.5, t = 0.5 gives e = 0 and depth 1, while t = 0 gives e = 1, depth 0
            // and so BankTop.
            var e = t < center ? (center - t) / center : (t - center) / (1 - center);
            var depth = 1 - Math.Pow(e, closeness);
            // Ripples are weighted by depth^10, so they only show near the deep middle: at depth
            // 0.9 the factor is about 0.35.
            var ripples = (6 * Math.Sin(x * 0.03 + jitterA) + 4 * Math.Sin(x * 0.07 + jitterB))
                * Math.Pow(depth, 10);
            ground[i] = Math.Min(BankTop + (deepest - BankTop) * depth + ripples, DeepestBottom);
        }
        // The slope just inside a bank is still above the waterline (BankTop 180 < Surface 195).
        // The search steps 1 px inward until the bottom lies below Surface, and stops at the
        // midpoint 640 whatever happens.
        var l = LeftBank;
        while (l < 640 && GroundY(l) <= Surface) l += 1;
        WaterLeft = l;
        var r = RightBank;
        while (r > 640 && GroundY(r) <= Surface) r -= 1;
        WaterRight = r;

        PlaceStones();
        PlacePlants();
        PlacePads(pond);
        PlaceFrogs(pond);
        PlaceSmallAnimals();
        PlantBankFlowers();

        // Three fish, sized 0.8 to 1.3, each with a random pond color and starting in open water.
        for (var i = 0; i < 3; i++)
        {
            Fish.Add(new SectionFish(rng, this, 0.8 + rng.NextDouble() * 0.5,
                Pond.FishColors[rng.Next(Pond.FishColors.Count)], RandomOpenWater()));
        }
        // Two swarms, one over each half of the water.
        var middle = (WaterLeft + WaterRight) / 2;
        Swarms.Add(new MidgeSwarm(rng, WaterLeft + 60, middle));
        Swarms.Add(new MidgeSwarm(rng, middle, WaterRight - 60));
        // Each swarm is filled up to its Size. Members counts the live midges, and CatchMidge and
        // Refill keep that count in step.
        foreach (var s in Swarms)
            while (s.Members < s.Size)
            {
                Midges.Add(new Midge(rng, s));
                s.Members++;
            }
        tilt = -(0.2 + rng.NextDouble() * 0.15);
        // The first beams get random ages in [0, 1), while replacements in Update start at 0.
        for (var i = 0; i < BeamCount; i++) Beams.Add(NewBeam(rng.NextDouble()));
        Specks = new Speck[SpeckCount];
        for (var i = 0; i < Specks.Length; i++)
        {
            var x = WaterLeft + rng.NextDouble() * (WaterRight - WaterLeft);
            // Specks start spread over the water span, between 8 px below the surface and 4 px
            // above the bottom.
            Specks[i] = new Speck
            {
                X = x,
                Y = Surface + 8 + rng.NextDouble() * (GroundY(x) - Surface - 12),
                Size = 0.8 + rng.NextDouble(),
                Shade = rng.Next(3),
                Phase = rng.NextDouble() * Math.PI * 2,
            };
        }
    }

    public double LeftBank { get; }
    public double RightBank { get; }
    public double WaterLeft { get; }
    public double WaterRight { get; }

    public event Action<Point, double, double> SheepBleated;
    public event Action<Point, double, bool> FrogCroaked;
    public event Action<Point> FrogPlopped;
    public event Action<Point, double> FishJumped;
    public event Action<Point, double> FishSplashed;
    public event Action<Point, double> BubbleBurst;

    public Speck[] Specks { get; }
    public double Time { get; private set; }
    public double BeamTilt => tilt;

    /// <summary>Depth of the basin bottom under a viewport x.</summary>
    public double GroundY(double x)
    {
        // The clamp keeps out-of-view x on the edge samples, and the Min lets x = 1280 use i = 159
        // with t = 1. Example: x = 12 gives f = 1.5, i = 1, t = 0.5, which is the average of
        // ground[1] and ground[2].
        var f = Math.Clamp(x, 0, Width) / SampleStep;
        var i = Math.Min((int)f, ground.Length - 2);
        var t = f - i;
        return ground[i] + (ground[i + 1] - ground[i]) * t;
    }

    public double SurfaceY(double x)
    {
        // A light wind runs the little waves along the clay pool.
        var w = 0.8 + 1.6 * Math.Abs(wind);
        return Surface + w * (0.6 * Math.Sin(x * 0.045 - Time * 1.6) + 0.4 * Math.Sin(x * 0.11 + Time * 2.3));
    }

    /// <summary>The same soft push as in the tank, in the pond's coordinates.</summary>
    public double Current(double x, double y, double time) =>
        0.6 * Math.Sin(time * 0.15 - x * 0.006) + 0.4 * Math.Sin(time * 0.25 + x * 0.013 + y * 0.01);

    /// <summary>
    /// Advances the scene by dt seconds. Per-frame flags such as Croaked, Plopped, Jumped and
    /// Splashed are read right after each creature's own Update and turned into events and
    /// splashes.
    /// </summary>
    public void Update(double dt, double wind)
    {
        Time += dt;
        this.wind = wind;

        foreach (var p in Plants) p.Update(this);
        foreach (var p in Pads) p.Update(this, wind);

        foreach (var s in Swarms)
        {
            s.Update(dt, Time);
            // At most one midge is added per swarm per frame when Refill allows it, and Members is
            // raised to match.
            if (s.Refill(dt)) { Midges.Add(new Midge(rng, s)); s.Members++; }
        }
        foreach (var m in Midges) m.Update(Time);

        foreach (var frog in Frogs)
        {
            frog.Update(dt);
            if (frog.Croaked) FrogCroaked?.Invoke(frog.Position, frog.VoicePitch, frog.Ribbit);
            if (frog.Plopped)
            {
                EmitSplash(frog.Position, 6);
                FrogPlopped?.Invoke(frog.Position);
            }
        }
        foreach (var fish in Fish)
        {
            fish.Update(dt);
            if (fish.Jumped)
            {
                // The jump splash comes at the take-off point, while the landing splash further
                // down uses the current position.
                EmitSplash(fish.Jump.Start, 6);
                FishJumped?.Invoke(fish.Jump.Start, fish.Size);
            }
            if (fish.Splashed)
            {
                // Splash size follows fish size: a 1.3 fish throws int(18.2) = 18 droplets.
                EmitSplash(fish.Position, (int)(14 * fish.Size));
                AddBubbles(new Point(fish.Position.X, fish.Position.Y + 10), 3);
                FishSplashed?.Invoke(fish.Position, fish.Size);
            }
        }
        jumpTimer -= dt;
        if (jumpTimer <= 0) SendFishUp();

        foreach (var b in Beetles) b.Update(dt);
        school?.Update(dt);
        foreach (var t in Tadpoles) t.Update(dt, Tadpoles);
        foreach (var s in Snails) s.Update(dt);
        UpdateInsects(dt, wind);
        UpdateVisitors(dt);
        UpdateMudBubbles(dt);

        // Limits BubbleBurst to one event every 0.06 s. Bubbles that burst within the pause are
        // still removed, but no event is raised for them.
        blubPause -= dt;
        // The loop runs backward so RemoveAt does not skip the next element.
        for (var i = Bubbles.Count - 1; i >= 0; i--)
        {
            var bubble = Bubbles[i];
            if (!bubble.Update(dt, Time, this))
            {
                Bubbles.RemoveAt(i);
                if (blubPause <= 0)
                {
                    blubPause = 0.06;
                    // The second argument is the radius divided by 2.5, so a radius of 3 passes
                    // 1.2.
                    BubbleBurst?.Invoke(new Point(bubble.X, Surface), bubble.Radius / 2.5);
                }
            }
        }
        for (var i = MudPuffs.Count - 1; i >= 0; i--)
            if (!MudPuffs[i].Update(dt)) MudPuffs.RemoveAt(i);
        for (var i = Splashes.Count - 1; i >= 0; i--)
            if (!Splashes[i].Update(dt)) Splashes.RemoveAt(i);

        // Every 8 to 20 s a new sun target is picked: with a 35% chance it is a dim 0.5 to 0.7,
        // otherwise a bright 0.9 to 1.0.
        sunTimer -= dt;
        if (sunTimer <= 0)
        {
            sunTimer = 8 + rng.NextDouble() * 12;
            sunTarget = rng.NextDouble() < 0.35 ? 0.5 + rng.NextDouble() * 0.2 : 0.9 + rng.NextDouble() * 0.1;
        }
        // Frame-rate independent easing with a 3 s time constant: after 3 s about 63% of the gap
        // is closed, whatever the frame rate.
        SunLevel += (sunTarget - SunLevel) * (1 - Math.Exp(-dt / 3.0));
        for (var i = 0; i < Beams.Count; i++)
            if (!Beams[i].Update(dt)) Beams[i] = NewBeam(0);

        UpdateSpecks(dt);
    }

    /// <summary>Pulls a point back onto the clay pool.</summary>
    public Point Clamped(Point p, double margin)
    {
        // x stays margin + 20 inside the water span, and y stays between Surface + margin and
        // bottom - margin. The Max keeps the upper bound from falling below the lower one over
        // shallows, where y then sticks to the top.
        var x = Math.Clamp(p.X, WaterLeft + margin + 20, WaterRight - margin - 20);
        var top = Surface + margin;
        return new Point(x, Math.Clamp(p.Y, top, Math.Max(top, GroundY(x) - margin)));
    }

    private void PlaceSmallAnimals()
    {
        Beetles.Add(new DivingBeetle(rng, this, RandomOpenWater()));
        school = new TadpoleSchool(rng, this);
        // Five to seven tadpoles, of which the first one or two (i < legged) are the legged kind.
        var n = 5 + rng.Next(3);
        var legged = 1 + rng.Next(2);
        for (var i = 0; i < n; i++) Tadpoles.Add(new Tadpole(rng, this, school, i < legged));
        var snails = 2 + rng.Next(3);
        for (var i = 0; i < snails; i++)
        {
            // Two to four snails. The first starts on Stones[0], which is the largest stone
            // because PlaceStones sorts them; the second starts on a random plant; the rest are
            // placed by their own constructor.
            var snail = new WaterSnail(rng, this, rng.NextDouble() < 0.5 ? SnailKind.Snail : SnailKind.RamsHorn);
            if (i == 0 && Stones.Count > 0) snail.StartOn(Stones[0]);
            else if (i == 1 && Plants.Count > 0) snail.StartOn(Plants[rng.Next(Plants.Count)]);
            Snails.Add(snail);
        }
    }

    private void PlantBankFlowers()
    {
        // Two bank strips that stay clear of the pool: from x = 6 to the left bank, and from the
        // right bank to 6 px short of the edge.
        foreach (var (from, to) in new[] { (6.0, LeftBank - 4), (RightBank + 4, Width - 6) })
        {
            var n = 2 + rng.Next(3);
            var step = (to - from) / n;
            for (var i = 0; i < n; i++)
            {
                // Each flower takes its own slot of width step and lands in the middle 60% of it,
                // so neighbours never touch.
                var x = from + (i + 0.2 + rng.NextDouble() * 0.6) * step;
                Flowers.Add(new MeadowFlower(new Point(x, BankTop + 1),
                    28 + rng.NextDouble() * 12, 6 + rng.NextDouble() * 2, (FlowerKind)rng.Next(4)));
            }
        }
    }

    /// <summary>Bumblebees once in a while and a butterfly very rarely – the two charms of the meadow.</summary>
    private void UpdateInsects(double dt, double wind)
    {
        beeTimer -= dt;
        // When the timer fires while a bee is still out, that chance is skipped until the next 20
        // to 40 s period, so at most one bee flies at a time. Butterflies follow the same rule.
        if (beeTimer <= 0)
        {
            beeTimer = 20 + rng.NextDouble() * 20;
            if (Bees.Count == 0)
                Bees.Add(new Bumblebee(rng, Flowers, rng.NextDouble() < 0.5, 60, BankTop + 3));
        }
        butterflyTimer -= dt;
        if (butterflyTimer <= 0)
        {
            butterflyTimer = 25 + rng.NextDouble() * 20;
            if (Butterflies.Count == 0)
                Butterflies.Add(new Butterfly(rng, Flowers, Array.Empty<Sheep>(), rng.NextDouble() < 0.5, 0, 60, BankTop + 3));
        }
        for (var i = Bees.Count - 1; i >= 0; i--)
        {
            Bees[i].Update(dt, Time, wind);
            if (Bees[i].Finished) Bees.RemoveAt(i);
        }
        for (var i = Butterflies.Count - 1; i >= 0; i--)
        {
            Butterflies[i].Update(dt, Time, wind);
            if (Butterflies[i].Finished) Butterflies.RemoveAt(i);
        }
    }

    /// <summary>Is this point over the clay pool, rather than over a bank.</summary>
    public bool Contains(Point p) => p.X > LeftBank + 2 && p.X < RightBank - 2;

    /// <summary>
    /// The ripple is pinned to the waterline, whatever the y of at.
    /// </summary>
    public void AddRipple(Point at, double maxRadius) => Ripples.Add(new Ripple(new Point(at.X, Surface), maxRadius));

    /// <summary>A bunny or a sheep strolling along the bank above the pool, from either end.</summary>
    private void UpdateVisitors(double dt)
    {
        // Every 40 to 80 s a visitor may come, but only if the bank is empty. It is a bunny with a
        // 60% chance, otherwise a single sheep, starting off-screen on the side it walks from (for
        // example, dir = 1 starts at x = -55 for a bunny).
        visitorTimer -= dt;
        if (visitorTimer <= 0)
        {
            visitorTimer = 40 + rng.NextDouble() * 40;
            if (Bunnies.Count == 0 && Flock.Count == 0)
            {
                var dir = rng.NextDouble() < 0.5 ? 1 : -1;
                if (rng.NextDouble() < 0.6)
                    Bunnies.Add(new Bunny(rng, dir, dir > 0 ? -55 : Width + 55, BankTop + 1, rng.Next(3), rng.Next(5) - 2, this, 3));
                else
                {
                    Flock.Add(new Sheep(rng, dir, dir > 0 ? -210 : Width + 210, BankTop + 1,
                        rng.Next(2), rng.Next(5) - 2, this, 2.85));
                }
            }
        }
        for (var i = Bunnies.Count - 1; i >= 0; i--)
        {
            Bunnies[i].Update(dt);
            if (Bunnies[i].Finished) Bunnies.RemoveAt(i);
        }
        for (var i = Flock.Count - 1; i >= 0; i--)
        {
            var sheep = Flock[i];
            sheep.Update(dt);
            if (sheep.Bleated) SheepBleated?.Invoke(new Point(sheep.X, sheep.GroundY), sheep.Depth, sheep.VoicePitch);
            if (sheep.Finished) Flock.RemoveAt(i);
        }
        // Surface ripples are aged here as well and dropped when their Update returns false.
        for (var i = Ripples.Count - 1; i >= 0; i--)
            if (!Ripples[i].Update(dt)) Ripples.RemoveAt(i);
    }

    /// <summary>A spot away from both banks and the shallow stones.</summary>
    public Point RandomOpenWater()
    {
        // Keeps 70 px from both water edges, 45 px below the surface and 35 px above the bottom.
        // Over a shallow spot bottom equals top, so the point sits at top.
        var x = WaterLeft + 70 + rng.NextDouble() * (WaterRight - WaterLeft - 140);
        var top = Surface + 45.0;
        var bottom = Math.Max(top, GroundY(x) - 35);
        return new Point(x, top + rng.NextDouble() * (bottom - top));
    }

    /// <summary>The midge closest to a point.</summary>
    public Midge NearestMidge(Point at)
    {
        // Returns null when there are no midges. Squared distances are enough for comparing, so no
        // square root is taken.
        Midge best = null;
        var bestSq = double.MaxValue;
        foreach (var midge in Midges)
        {
            var d = (midge.Position - at).LengthSquared;
            if (d < bestSq)
            {
                bestSq = d;
                best = midge;
            }
        }
        return best;
    }

    public void EmitMud(Point at)
    {
        // Three to five puffs that start moving upward with negative VelocityY, and whose Gravity
        // is -4 rather than the 520 used for splashes.
        var n = 3 + rng.Next(3);
        for (var i = 0; i < n; i++)
        {
            MudPuffs.Add(new Particle
            {
                X = at.X + (rng.NextDouble() - 0.5) * 6,
                Y = at.Y,
                VelocityX = (rng.NextDouble() - 0.5) * 16,
                VelocityY = -6 - rng.NextDouble() * 10,
                Life = 1.2 + rng.NextDouble() * 0.8,
                MaxLife = 2,
                Size = 2 + rng.NextDouble() * 2.5,
                Gravity = -4,
                Color = MudColor,
            });
        }
    }

    // The bottom of a clay pool is mud ground up on the spot, and a little of it
    // comes up every so often as a train of small close-set bubbles.
    private void UpdateMudBubbles(double dt)
    {
        // While a train is running, one bubble rises every 0.1 to 0.3 s and the method returns
        // early, so the main timer waits until the train ends.
        if (trainLeft > 0)
        {
            trainTimer -= dt;
            if (trainTimer <= 0)
            {
                trainTimer = 0.1 + rng.NextDouble() * 0.2;
                trainLeft--;
                Bubbles.Add(new RisingBubble(rng,
                    new Point(trainSource.X + (rng.NextDouble() - 0.5) * 3, trainSource.Y),
                    2 + rng.NextDouble() * 1.5));
            }
            return;
        }
        mudBubbleTimer -= dt;
        if (mudBubbleTimer > 0) return;
        // The next train comes 8 to 16 s later. It starts 60 px in from the water edges and 2 px
        // above the bottom, holds 2 to 6 bubbles, and its first bubble comes on the next frame
        // because trainTimer is 0.
        mudBubbleTimer = 8 + rng.NextDouble() * 8;
        var x = WaterLeft + 60 + rng.NextDouble() * (WaterRight - WaterLeft - 120);
        trainSource = new Point(x, GroundY(x) - 2);
        trainLeft = 2 + rng.Next(5);
        trainTimer = 0;
    }

    private void SendFishUp()
    {
        // jumpTimer is set to 1 first, so a failed attempt is tried again a second later. Any fish
        // already jumping or returning cancels the whole attempt.
        jumpTimer = 1;
        SectionFish candidate = null;
        var seen = 0;
        foreach (var fish in Fish)
        {
            if (fish.State is SectionFishState.Jumping or SectionFishState.Returning) return;
            if (!fish.Free) continue;
            // Reservoir sampling: the k-th free fish replaces the candidate with probability 1/k,
            // so with three free fish each is picked with chance 1/3 in a single pass.
            if (rng.Next(++seen) == 0) candidate = fish;
        }
        if (candidate == null) return;
        candidate.StartJump(Midges.Count > 0 ? Midges[rng.Next(Midges.Count)] : null);
        // Only a jump that actually starts pushes the next attempt out to 20 to 40 s.
        jumpTimer = 20 + rng.NextDouble() * 20;
    }

    /// <summary>A pointer press over the pool: a sitting frog is startled, a fish nearly caught.</summary>
    public void Poke(Point p)
    {
        // Frogs take priority: the first frog that covers the point is startled and the fish are
        // left alone.
        foreach (var frog in Frogs)
            if (frog.Covers(p))
            {
                frog.Startle();
                return;
            }
        SectionFish nearest = null;
        // Each fish is tested against an ellipse, 13·half wide and 6·half high (39 by 18 px for a
        // fish of size 1). Starting nearestSq at 1 means only a press inside some fish's ellipse
        // counts, and of those the fish closest in scaled terms is startled. Fish with a Jump are
        // skipped.
        var nearestSq = 1.0;
        foreach (var fish in Fish)
        {
            if (fish.Jump != null) continue;
            var half = 3 * fish.Size;
            var dx = (p.X - fish.Position.X) / (13 * half);
            var dy = (p.Y - fish.Position.Y) / (6 * half);
            if (dx * dx + dy * dy < nearestSq) { nearestSq = dx * dx + dy * dy; nearest = fish; }
        }
        nearest?.Startle(p);
    }

    public bool CatchMidge(Midge midge)
    {
        // Returns false if the midge is already gone, for example taken by another catcher in the
        // same frame. Otherwise it lowers the swarm's Members so Refill can replace the midge
        // later.
        if (!Midges.Remove(midge)) return false;
        midge.Swarm.Members--;
        return true;
    }

    public void AddBubbles(Point at, int count)
    {
        for (var i = 0; i < count; i++)
            Bubbles.Add(new RisingBubble(rng, new Point(at.X + (rng.NextDouble() - 0.5) * 8, at.Y + i * 7), 1.5 + rng.NextDouble() * 1.5));
    }

    private void EmitSplash(Point at, int count)
    {
        for (var i = 0; i < count; i++)
        {
            // Angles run from -0.15π to -0.85π, which in y-down screen space is an upward fan that
            // avoids near-horizontal shots. Speeds are 60 to 170 px/s, and every droplet starts on
            // the waterline.
            var a = -Math.PI * (0.15 + 0.7 * rng.NextDouble());
            var speed = 60 + rng.NextDouble() * 110;
            Splashes.Add(new Particle
            {
                X = at.X,
                Y = Surface,
                VelocityX = Math.Cos(a) * speed,
                VelocityY = Math.Sin(a) * speed,
                Life = 0.4 + rng.NextDouble() * 0.3,
                MaxLife = 0.7,
                Size = 1.6 + rng.NextDouble() * 1.8,
                Gravity = 520,
                Color = SplashColor,
            });
        }
    }

    private void PlaceFrogs(Pond pond)
    {
        // Pads without a flower sort first (false before true), then larger pads. Frogs are paired
        // by index with pond.Frogs for size and pitch, and if there are fewer pads than pond
        // frogs, the extra frogs are not placed.
        var candidates = Pads.OrderBy(p => p.HasFlower).ThenByDescending(p => p.Size).Take(pond.Frogs.Count).ToList();
        for (var i = 0; i < candidates.Count; i++)
            Frogs.Add(new SectionFrog(rng, this, candidates[i], pond.Frogs[i].Size, pond.Frogs[i].VoicePitch));
    }

    private void UpdateSpecks(double dt)
    {
        for (var i = 0; i < Specks.Length; i++)
        {
            // The ref alias makes the position changes below write straight into the array
            // element.
            ref var s = ref Specks[i];
            // Specks drift right at 0.5 to 5.5 px/s and wrap to the left water edge. Any speck
            // that leaves the band between 6 px below the surface and 4 px above the bottom is
            // given a new random y inside it.
            s.X += (3 + 2.5 * Math.Sin(Time * 0.3 + s.Phase)) * dt;
            s.Y += 2 * Math.Sin(Time * 0.5 + s.Phase * 2) * dt;
            if (s.X > WaterRight) s.X = WaterLeft;
            var floor = GroundY(s.X) - 4;
            if (s.Y < Surface + 6 || s.Y > floor)
                s.Y = Math.Max(Surface + 6, Math.Min(floor, Surface + 8 + rng.NextDouble() * (floor - Surface - 8)));
        }
    }

    private LightBeam NewBeam(double age) =>
        new(WaterLeft + rng.NextDouble() * (WaterRight - WaterLeft + 120),
            25 + rng.NextDouble() * 50, 0.45 + rng.NextDouble() * 0.55,
            4 + rng.NextDouble() * 4, 6 + rng.NextDouble() * 9,
            4 + rng.NextDouble() * 4, (rng.NextDouble() - 0.5) * 4, age);

    private void PlaceStones()
    {
        // Up to 50 tries for the two or three big stones, each needing water at least 120 px deep
        // and 220 px from any stone. A shallow basin can therefore end up with fewer of them.
        var left = WaterLeft + 50;
        var right = WaterRight - 50;

        // Two or three big ones in the deep part, well apart.
        var big = 2 + rng.Next(2);
        for (var tries = 0; tries < 50 && Stones.Count < big; tries++)
        {
            var x = left + rng.NextDouble() * (right - left);
            if (GroundY(x) < Surface + 120) continue;
            if (Stones.Any(s => Math.Abs(s.X - x) < 220)) continue;
            AddStone(x, 30 + rng.NextDouble() * 15, 0.55 + rng.NextDouble() * 0.2);
        }
        // A handful of smaller ones, some grouped around the last stone laid.
        var small = 6 + rng.Next(9);
        for (var i = 0; i < small; i++)
        {
            // 40% of the small stones land within ±35 px of the most recently added stone.
            // Attempts where the water is less than 60 px deep are dropped, not retried.
            var x = Stones.Count > 0 && rng.NextDouble() < 0.4
                ? Math.Clamp(Stones[^1].X + (rng.NextDouble() - 0.5) * 70, left, right)
                : left + rng.NextDouble() * (right - left);
            if (GroundY(x) < Surface + 60) continue;
            AddStone(x, 8 + rng.NextDouble() * 18, 0.5 + rng.NextDouble() * 0.3);
        }
        // Sorted largest first, so Stones[0] is the biggest stone, which PlaceSmallAnimals relies
        // on.
        Stones.Sort((a, b) => b.RadiusX.CompareTo(a.RadiusX));
    }

    private void PlacePlants()
    {
        var left = WaterLeft + 40;
        var right = WaterRight - 40;

        // Dotted over the pond.
        var rushes = 8 + rng.Next(5);
        // Eight to twelve loose plants of the first three PlantKind values, none of them in front.
        for (var i = 0; i < rushes; i++)
            AddPlant(left + rng.NextDouble() * (right - left), (PlantKind)rng.Next(3), false);

        // Dense stands, in front of the rest.
        var stands = 2 + rng.Next(3);
        for (var s = 0; s < stands; s++)
        {
            // Each stand sits in its own equal slot of the span, within the middle 60% of that
            // slot.
            var stand = new PlantStand(left + (s + 0.2 + rng.NextDouble() * 0.6) * (right - left) / stands,
                35 + rng.NextDouble() * 20);
            Stands.Add(stand);
            var count = 7 + rng.Next(5);
            for (var i = 0; i < count; i++)
            {
                var x = stand.X + (rng.NextDouble() * 2 - 1) * stand.HalfWidth;
                var r = rng.NextDouble();
                var kind = r < 0.4 ? PlantKind.Ribbon : r < 0.75 ? PlantKind.Waterweed : PlantKind.Milfoil;
                AddPlant(x, kind, true);
            }
        }
        // Every plant gets one Update right after placement, before the first frame.
        foreach (var p in Plants) p.Update(this);
    }

    private void AddPlant(double x, PlantKind kind, bool front)
    {
        // Milfoil grows as 3 to 5 clumps within 7 px of x; other kinds are a single stem.
        var clumps = kind == PlantKind.Milfoil ? 3 + rng.Next(3) : 1;
        for (var c = 0; c < clumps; c++)
        {
            // Only milfoil clumps spread out, by ±7 px; single stems stay at x.
            var cx = x + (clumps > 1 ? (rng.NextDouble() - 0.5) * 14 : 0);
            var floor = GroundY(cx);
            var room = floor - Surface - 25;
            // Stems are skipped where the water leaves less than 60 px of room. Milfoil fills 55
            // to 95% of the room. Other kinds use 80% of a room under 100; otherwise they get 100
            // up to min(room, 380). For example, room 200 gives 100 to 200.
            if (room < 60) continue;
            var height = kind == PlantKind.Milfoil ? room * (0.55 + rng.NextDouble() * 0.4)
                : room < 100 ? room * 0.8
                : 100 + rng.NextDouble() * (Math.Min(room, 380) - 100);
            // The root sits 3 px below the bottom, so the stem base is hidden in the ground.
            Plants.Add(new WaterPlant(rng, kind, new Point(cx, floor + 3), height, front));
        }
    }

    private void PlacePads(Pond pond)
    {
        var left = WaterLeft + 70;
        var right = WaterRight - 70;
        foreach (var lily in pond.LilyPads)
        {
            // Pads are the pond's lily size scaled by 3.2. Each gets up to 60 tries, skipping
            // spots less than 80 px deep or too close to another pad, and a lily with no fit is
            // left out. The stem root is offset up to ±50 px and clamped to the same span.
            var size = lily.Size * 3.2;
            for (var tries = 0; tries < 60; tries++)
            {
                var x = left + rng.NextDouble() * (right - left);
                if (GroundY(x) < Surface + 80) continue;
                if (Pads.Any(p => Math.Abs(p.X - x) < p.Size + size + 20)) continue;
                var rootX = Math.Clamp(x + (rng.NextDouble() - 0.5) * 100, left, right);
                Pads.Add(new SectionPad(rng, x, size, lily.HasFlower, lily.FlowerColor,
                    new Point(rootX, GroundY(rootX) + 1)));
                break;
            }
        }
        // Pads get one initial Update with no wind.
        foreach (var p in Pads) p.Update(this, 0);
    }

    private void AddStone(double x, double radius, double flatness)
    {
        // The stone's centre sits 0.35 of its vertical radius above the ground, so it looks partly
        // sunk.
        var ry = radius * flatness;
        Stones.Add(new Stone(x, GroundY(x) - ry * 0.35, radius, ry, rng.Next(Stone.ShadeCount), (rng.NextDouble() - 0.5) * 16));
    }
}
