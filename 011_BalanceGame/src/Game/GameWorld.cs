/*
 * Runs the balancing game and the meadow scene around it. Advance turns real frame time into fixed
 * ticks, and each Tick updates wind, windsock, seesaw, bubble, leaves, notes, clouds, particles,
 * trees and wildlife in a fixed order, because later steps read what earlier ones set. The input
 * methods PointerDown, PointerMove and SteerWeight set the seesaw's weight target or start a
 * round, and the phase runs Ready, then Playing, then GameOver, after which a new round may start.
 * Events carry a pan value from -1 to 1, taken from the source's x position. Ambient mode adds a
 * pond, a zeppelin, sheep and an underwater section reached by double-click, and while that
 * section is shown or fading the meadow stops updating.
 */
using System.Windows;
using System.Windows.Media;

namespace BalanceGame.Game;

/// <summary>
/// The whole playfield: the seesaw, the things around it, and the rules of the
/// balancing game.  Time is advanced in fixed steps so the physics does
/// not depend on frame rate, and none of the randomness uses a fixed seed.
/// </summary>
internal sealed class GameWorld
{
    public const double Width = 1280, Height = 720;
    public const double GroundY = 600;
    /// <summary>
    /// Each Tick advances exactly this much, so a 1/60 s frame yields two ticks.
    /// </summary>
    public const double Step = 1.0 / 120;
    /// <summary>
    /// Seconds after a pop before a click or fresh key press may start a new round (see
    /// CanRestart).
    /// </summary>
    private const double RestartDelay = 1.0;
    /// <summary>
    /// UpdateSection moves UnderwaterBlend by dt / 0.5, which is 1/60 per tick, so a full fade
    /// takes 60 ticks.
    /// </summary>
    private const double ViewFadeTime = 0.5;
    /// <summary>
    /// Range in seconds from which UpdateTip re-arms tipTimer.
    /// </summary>
    private const double TipPauseMin = 60, TipPauseMax = 120;

    /// <summary>
    /// Spark colors for a collected note, one picked at random per particle.
    /// </summary>
    private static readonly Color[] SparkColors =
    {
        Color.FromRgb(255, 227, 138), Color.FromRgb(242, 193, 46), Colors.White,
    };
    /// <summary>
    /// One color is picked at random for each spawned leaf and reused for its crumbs.
    /// </summary>
    private static readonly Color[] LeafColors =
    {
        Color.FromRgb(93, 161, 48), Color.FromRgb(140, 198, 63), Color.FromRgb(242, 193, 46),
        Color.FromRgb(232, 129, 42), Color.FromRgb(200, 56, 43), Color.FromRgb(154, 101, 50),
        Color.FromRgb(181, 85, 43),
    };
    /// <summary>
    /// Pop droplets pick at random; pond splashes always use index 1.
    /// </summary>
    private static readonly Color[] DropletColors =
        { Colors.White, Color.FromRgb(200, 236, 255), Color.FromRgb(255, 214, 242) };

    /// <summary>
    /// Frame time not yet spent on ticks, carried between Advance calls.
    /// </summary>
    private double accumulator;
    private double spawnTimer;
    /// <summary>
    /// -1, 0 or 1 as last passed to SteerWeight; while nonzero, pointer moves are ignored.
    /// </summary>
    private int keyDirection;
    /// <summary>
    /// Seconds the current key direction has been held, driving the speed ramp in SteerByKeys.
    /// </summary>
    private double keyHeld;
    /// <summary>
    /// Recorded on every pointer move, even when not playing, so a key change knows where the
    /// pointer was.
    /// </summary>
    private Point lastPointer;
    /// <summary>
    /// Where the pointer was when keys last changed; null means the mouse steers freely.
    /// </summary>
    private Point? keyPointer;
    private double noteTimer;

    /// <summary>
    /// Key speed ramps from 700 to 1600 px/s over 0.4 s, the target may lead the weight by at most
    /// 120 px, and on release the target coasts by velocity times 0.04 s.
    /// </summary>
    private const double KeySpeedStart = 700, KeySpeedFull = 1600, KeyRampTime = 0.4, KeyLead = 120, KeyStopTime = 0.04;
    /// <summary>
    /// Pixels the pointer must move from keyPointer before the mouse steers again.
    /// </summary>
    private const double MouseTakeOver = 12;
    /// <summary>
    /// Seconds of shield per note; ShieldLeft divides by this to give a 0..1 fraction.
    /// </summary>
    private const double ShieldDuration = 15;
    /// <summary>
    /// First note after 20 s of play, then 30 to 50 s between notes.
    /// </summary>
    private const double FirstNote = 20, NotePauseMin = 30, NotePauseMax = 50;
    private readonly Random rng = new();

    /// <summary>
    /// Seconds until the first spawn of each creature, counted from world creation.
    /// </summary>
    private double birdTimer = 5.0, beeTimer = 4.0, butterflyTimer = 6.0;
    private double bunnyTimer = 12.0, sheepTimer = 3.0, cricketTimer = 4.0;
    private double tipTimer = 25;

    /// <summary>
    /// The bubble is reset after the seesaw exists because it is placed against it; pond events
    /// become sound events with a pan value and, except croaks, also throw splash particles.
    /// </summary>
    public GameWorld(bool ambient = false)
    {
        Ambient = ambient;
        Wind = new Wind(rng);
        Seesaw = new Seesaw(new Point(640, 420));
        // Seesaw stop hits are passed on unchanged to listeners of this world.
        Seesaw.StopHit += impact => SeesawStopHit?.Invoke(impact);
        Bubble = new Bubble();
        Windsock = new Windsock();
        Bubble.Reset(Seesaw);
        if (ambient)
        {
            Zeppelin = new Zeppelin(rng);
            Pond = new Pond(rng);
            Pond.FishJumped += (at, size) => { EmitSplash(at, 6); FishJumped?.Invoke(PanOf(at.X), size); };
            // Splash size follows the fish: size 1.5 gives (int)(14 * 1.5) = 21 droplets.
            Pond.FishSplashed += (at, size) => { EmitSplash(at, (int)(14 * size)); FishSplashed?.Invoke(PanOf(at.X), size); };
            Pond.FrogCroaked += (at, pitch, ribbit) => FrogCroaked?.Invoke(PanOf(at.X), pitch, ribbit);
            Pond.FrogPlopped += at => { EmitSplash(at, 4); FrogPlopped?.Invoke(PanOf(at.X)); };
        }
        // Planted after Pond is assigned so planting receives the pond, which is null outside
        // ambient mode.
        Flowers = MeadowFlower.Plant(rng, Pond);
        Trees = Tree.PlantBackground(rng);
        // Five clouds at random x, with height 50 to 220 and scale 0.7 to 1.4.
        for (int i = 0; i < 5; i++)
            Clouds.Add(new Cloud(rng.NextDouble() * Width, 50 + rng.NextDouble() * 170, 0.7 + rng.NextDouble() * 0.7));
    }

    public Wind Wind { get; }
    public Seesaw Seesaw { get; }
    public Bubble Bubble { get; }
    public Windsock Windsock { get; }
    public List<Leaf> Leaves { get; } = new();
    public List<Particle> Particles { get; } = new();
    public List<Cloud> Clouds { get; } = new();
    public List<Bird> Birds { get; } = new();
    public List<Bumblebee> Bees { get; } = new();
    public List<Butterfly> Butterflies { get; } = new();
    public List<Bunny> Bunnies { get; } = new();
    public List<Sheep> Sheep { get; } = new();
    /// <summary>
    /// Time the tip appeared; negative infinity means no tip is showing.
    /// </summary>
    public double TipStart { get; private set; } = double.NegativeInfinity;
    public List<MeadowFlower> Flowers { get; }
    public List<Tree> Trees { get; }
    public bool Ambient { get; }
    public Pond? Pond { get; }
    public Zeppelin? Zeppelin { get; }
    /// <summary>
    /// Created on the first dive and kept for later dives.
    /// </summary>
    public PondSection? Section { get; private set; }
    public bool Underwater { get; private set; }
    /// <summary>
    /// 0 shows the meadow, 1 shows the underwater section fully; values between are mid-fade.
    /// </summary>
    public double UnderwaterBlend { get; private set; }
    /// <summary>
    /// While true, Tick updates only the section and skips pond, leaves, particles, trees, wildlife
    /// and the ground check.
    /// </summary>
    public bool MeadowRests => Underwater || UnderwaterBlend > 0;
    public GamePhase Phase { get; private set; }
    public bool Paused { get; private set; }
    public double Time { get; private set; }
    public double SurvivalTime { get; private set; }
    public double BestTime { get; private set; }
    public bool NewBest { get; private set; }
    public int Dodged { get; private set; }
    public PopCause Cause { get; private set; }
    public double PopTime { get; private set; }
    public Point PopPosition { get; private set; }
    /// <summary>
    /// Rises linearly to 1 at 150 s of survival; 45 s gives 0.3.
    /// </summary>
    public double Difficulty => Math.Clamp(SurvivalTime / 150.0, 0, 1);
    public double ShieldTime { get; private set; }
    public bool Shielded => ShieldTime > 0;
    public double ShieldLeft => ShieldTime / ShieldDuration;
    public event Action<double>? NoteCollected;
    public event Action<double>? LeafShattered;
    /// <summary>
    /// True only after a pop and once RestartDelay seconds of world time have passed since it.
    /// </summary>
    public bool CanRestart => Phase == GamePhase.GameOver && Time - PopTime >= RestartDelay;
    public event Action<double>? BubblePopped;
    public event Action<double>? SeesawStopHit;
    public event Action<double, BirdKind, double>? BirdChirped;
    public event Action<double, double>? FishJumped;
    public event Action<double, double>? FishSplashed;
    public event Action<double, double, bool>? FrogCroaked;
    public event Action<double>? FrogPlopped;
    public event Action<double, double>? BubbleBurst;
    public event Action<double, double, double>? SheepBleated;
    public event Action<double, double>? CricketChirped;

    /// <summary>
    /// Paused worlds also hold the accumulator still, so unpausing runs no catch-up. Frame time is
    /// capped at 0.1 s, so a long stall runs at most 12 ticks. The 1e-9 tolerance keeps rounding
    /// leftovers just under Step from pushing a tick into the next frame.
    /// </summary>
    public void Advance(double dt)
    {
        if (Paused)
            return;
        accumulator += Math.Min(dt, 0.1);
        while (accumulator >= Step - 1e-9)
        {
            Tick(Step);
            accumulator -= Step;
        }
    }

    /// <summary>
    /// Has effect only while playing; in Ready or GameOver the flag stays as it is.
    /// </summary>
    public void TogglePause()
    {
        if (Phase == GamePhase.Playing)
            Paused = !Paused;
    }

    /// <summary>
    /// Drag and key steering are released in every phase, so nothing carries on when play resumes;
    /// pausing itself happens only while playing.
    /// </summary>
    public void PauseForBreak()
    {
        Seesaw.Dragging = false;
        keyDirection = 0;
        if (Phase == GamePhase.Playing)
            Paused = true;
    }

    /// <summary>
    /// Time the current hint began; starts at 0, RestartHint sets it to now and EndHint sets
    /// negative infinity.
    /// </summary>
    public double HintStart { get; private set; }

    public void RestartHint() => HintStart = Time;

    // Leaving the display takes the question off it again — the answer
    // does not travel with you — so the next visit sees the start once more.
    private void EndHint() => HintStart = double.NegativeInfinity;

    /// <summary>
    /// When the countdown expires it re-arms for 60 to 120 s and shows the tip only if the hint is
    /// over ten seconds old. After EndHint, Time minus negative infinity is infinite, so the next
    /// expiry always shows it.
    /// </summary>
    private void UpdateTip(double dt)
    {
        tipTimer -= dt;
        if (tipTimer > 0)
            return;
        tipTimer = TipPauseMin + rng.NextDouble() * (TipPauseMax - TipPauseMin);
        // The answer comes up on its own only when the question is already
        // more than ten seconds old.
        if (Time - HintStart > 10)
            TipStart = Time;
    }

    /// <summary>
    /// In ambient mode a press only pokes the underwater section, and only once it is fully shown.
    /// In the game a press starts a round from Ready or after the restart delay, then hands control
    /// straight to the mouse by clearing keyPointer and moving the weight toward the press.
    /// </summary>
    public void PointerDown(Point p)
    {
        if (Ambient)
        {
            if (Underwater && UnderwaterBlend >= 1)
                Section?.Poke(p);
            return;
        }
        if (Paused)
            return;
        if (Phase == GamePhase.Ready || CanRestart)
            Start();
        keyPointer = null;
        PointerMove(p);
    }

    public void PointerMove(Point p)
    {
        lastPointer = p;
        // The position is stored before this check so a later key change records where the pointer
        // really is.
        if (Phase != GamePhase.Playing || Paused || keyDirection != 0)
            return;

        if (keyPointer is Point pressedAt)
        {
            // Small jitter after a key press, under 12 px from where the keys took over, leaves
            // the keys in control.
            if ((p - pressedAt).Length < MouseTakeOver)
                return;
            keyPointer = null;
        }

        // The first part of the local point is the offset along the plank, clamped to the weight's
        // travel.
        Seesaw.WeightTarget = Math.Clamp(Seesaw.ToLocal(p).Item1, -Seesaw.WeightLimit, Seesaw.WeightLimit);
        Seesaw.Dragging = true;
    }

    /// <summary>
    /// The keys take over the weight: it slides toward
    /// <paramref name="direction"/> while the key is held
    /// (-1 = left, 1 = right, 0 = let it go).  On release it coasts briefly
    /// to a stop, and the mouse takes over again only once it has moved a
    /// little from where it was when the key was pressed.
    /// </summary>
    public void SteerWeight(int direction, bool freshPress)
    {
        if (Ambient)
            return;
        // Only a fresh press starts a round; held-key repeats do not.
        if (freshPress && direction != 0 && !Paused && (Phase == GamePhase.Ready || CanRestart))
            Start();
        // Repeats of the held direction return here, so keyHeld keeps ramping.
        if (direction == keyDirection)
            return;
        // Any change restarts the ramp and pins the pointer position, so the mouse must move to
        // take over again.
        keyHeld = 0;
        keyPointer = lastPointer;
        if (Phase == GamePhase.Playing)
        {
            // The coast applies only on release from a held direction: a weight velocity of 1000
            // px/s gives a 40 px glide. Switching straight from left to right gives no coast, and
            // the target snaps to the weight.
            double ride = keyDirection != 0 && direction == 0
                ? Seesaw.WeightVelocity * KeyStopTime : 0;
            Seesaw.WeightTarget = Math.Clamp(Seesaw.WeightPosition + ride,
                -Seesaw.WeightLimit, Seesaw.WeightLimit);
            Seesaw.Dragging = true;
        }
        keyDirection = direction;
    }

    /// <summary>
    /// Works only in ambient mode with a pond, and not mid-fade. A double-click inside the pond
    /// dives, one above the section's surface comes back up, and any other place returns early.
    /// Both changes hide the tip and re-arm its countdown at 60 s.
    /// </summary>
    public void DoubleClick(Point p)
    {
        if (!Ambient || Pond == null || (UnderwaterBlend > 0 && UnderwaterBlend < 1))
            return;
        if (!Underwater && Pond.Contains(p, -0.05))
        {
            Section ??= CreateSection(Pond);
            Underwater = true;
            RestartHint();
        }
        else if (Underwater && p.Y < PondSection.Surface)
        {
            Underwater = false;
            EndHint();
        }
        else
        {
            return;
        }
        TipStart = double.NegativeInfinity;
        tipTimer = TipPauseMin;
    }

    /// <summary>
    /// Resets only per-round state; BestTime survives across rounds. The first leaf comes 1.5 s in.
    /// </summary>
    private void Start()
    {
        Phase = GamePhase.Playing;
        SurvivalTime = 0;
        Dodged = 0;
        NewBest = false;
        spawnTimer = 1.5;
        noteTimer = FirstNote;
        ShieldTime = 0;
        Leaves.Clear();
        Seesaw.Reset();
        Bubble.Reset(Seesaw);
    }

    /// <summary>
    /// Wind is updated first because windsock, bubble, clouds, pond, leaves and trees read
    /// Wind.Value later in the same tick. Outside play the wind runs at a fixed difficulty of 0.2.
    /// </summary>
    private void Tick(double dt)
    {
        Time += dt;
        bool playing = Phase == GamePhase.Playing;

        Wind.Update(dt, playing ? Difficulty : 0.2);
        Windsock.Update(dt, Wind.Value);

        // Keys move the target before the seesaw update so the new target applies in this tick.
        if (playing && keyDirection != 0)
            SteerByKeys(dt);
        // A popped bubble no longer weighs on the plank, so null is passed instead of its offset.
        Seesaw.Update(dt, Bubble.State == BubbleState.Popped ? null : Bubble.PlankOffset);

        if (playing)
        {
            SurvivalTime += dt;
            ShieldTime = Math.Max(0, ShieldTime - dt);
            Bubble.Update(dt, Seesaw, Wind.Value, Shielded);
            SpawnLeaves(dt);
            SpawnNote(dt);
        }
        else if (Phase == GamePhase.Ready)
        {
            // Before the first round the bubble is kept placed on the seesaw.
            Bubble.Place(Seesaw);
        }

        foreach (Cloud cloud in Clouds)
            cloud.Update(dt, Wind.Value);

        if (Ambient)
            UpdateTip(dt);

        if (Section != null)
        {
            UpdateSection(dt);
            if (MeadowRests)
                return;
        }
        Pond?.Update(dt, Wind.Value);

        UpdateLeaves(dt);
        UpdateParticles(dt);
        Zeppelin?.Update(dt);
        foreach (Tree tree in Trees)
            tree.Update(dt, Wind.Value, Time);
        UpdateWildlife(dt);

        // Checked last; a leaf pop earlier in this tick already set GameOver, so the bubble cannot
        // pop twice.
        if (Phase == GamePhase.Playing && Bubble.TouchesGround(GroundY))
            Pop(PopCause.Ground);
    }

    /// <summary>
    /// Section events are forwarded with a pan value; unlike pond events, none of them throws
    /// splash particles here.
    /// </summary>
    private PondSection CreateSection(Pond pond)
    {
        var section = new PondSection(rng, pond);
        section.FrogCroaked += (at, pitch, ribbit) => FrogCroaked?.Invoke(PanOf(at.X), pitch, ribbit);
        section.FrogPlopped += at => FrogPlopped?.Invoke(PanOf(at.X));
        section.FishJumped += (at, size) => FishJumped?.Invoke(PanOf(at.X), size);
        section.FishSplashed += (at, size) => FishSplashed?.Invoke(PanOf(at.X), size);
        section.BubbleBurst += (at, size) => BubbleBurst?.Invoke(PanOf(at.X), size);
        section.SheepBleated += (at, size, pitch) => SheepBleated?.Invoke(PanOf(at.X), size, pitch);
        return section;
    }

    /// <summary>
    /// Dives fade over half a second in each direction.  While the meadow is
    /// out of sight or fading, only the underwater section moves on.
    /// </summary>
    private void UpdateSection(double dt)
    {
        UnderwaterBlend = Underwater
            ? Math.Min(1, UnderwaterBlend + dt / ViewFadeTime)
            : Math.Max(0, UnderwaterBlend - dt / ViewFadeTime);
        // The section moves only while the meadow rests, so once the fade back ends it stays
        // frozen until the next dive.
        if (MeadowRests)
            Section!.Update(dt, Wind.Value);
    }

    /// <summary>
    /// After 0.2 s held the speed is 700 + 900 * 0.5 = 1150 px/s, about 9.6 px per tick. The target
    /// is clamped to 120 px either side of the weight so it cannot run far ahead, and then to the
    /// weight's travel limits.
    /// </summary>
    private void SteerByKeys(double dt)
    {
        keyHeld += dt;
        double speed = Lerp(KeySpeedStart, KeySpeedFull, Math.Min(1, keyHeld / KeyRampTime));
        double target = Math.Clamp(
            Seesaw.WeightTarget + keyDirection * speed * dt,
            Seesaw.WeightPosition - KeyLead,
            Seesaw.WeightPosition + KeyLead);
        Seesaw.WeightTarget = Math.Clamp(target, -Seesaw.WeightLimit, Seesaw.WeightLimit);
        Seesaw.Dragging = true;
    }

    private void SpawnLeaves(double dt)
    {
        spawnTimer -= dt;
        if (spawnTimer > 0)
            return;

        double difficulty = Difficulty;
        // Gap runs from 1.7 s at difficulty 0 to 0.55 s at 1, times 0.6 to 1.4; at difficulty 0.5
        // that is 0.675 to 1.575 s.
        spawnTimer = Lerp(1.7, 0.55, difficulty) * (0.6 + rng.NextDouble() * 0.8);
        // Chance of aiming at the bubble rises from 30% to 50% with difficulty.
        bool aimed = rng.NextDouble() < 0.3 + 0.2 * difficulty;
        // Aimed leaves start within 60 px of the bubble's x; others anywhere from 180 to 1100.
        double x = aimed
            ? Bubble.Position.X + (rng.NextDouble() * 2 - 1) * 60
            : 180 + rng.NextDouble() * (Width - 360);
        Color color = LeafColors[rng.Next(LeafColors.Length)];
        // Size 26 to 48. The next value grows from 70 to 140 with difficulty, jittered by ±15%.
        // false and null mark an ordinary leaf with no strip.
        Leaves.Add(new Leaf(rng, x, -40, 26 + rng.NextDouble() * 22, rng.Next(Leaf.ShapeCount), color,
            Lerp(70, 140, difficulty) * (0.85 + rng.NextDouble() * 0.3), false, null));
    }

    private void UpdateLeaves(double dt)
    {
        // Iterates backwards so RemoveAt does not skip the following leaf.
        for (int i = Leaves.Count - 1; i >= 0; i--)
        {
            Leaf leaf = Leaves[i];
            leaf.Update(dt, Wind.Value);

            if (leaf.State == LeafState.Falling)
            {
                var position = new Point(leaf.X, leaf.Y);
                // Bubble contact is tested first, then the seesaw, then landing, so a leaf
                // touching both bubble and plank counts against the bubble.
                if (Phase == GamePhase.Playing && Bubble.State != BubbleState.Popped &&
                    (position - Bubble.Position).Length < Bubble.Radius + leaf.HitRadius)
                {
                    // A note grants the shield and is removed at once, without waiting for
                    // Finished.
                    if (leaf.IsNote)
                    {
                        CollectNote(leaf);
                        Leaves.RemoveAt(i);
                        continue;
                    }
                    // Under the shield a hit leaf shatters and counts as dodged instead of
                    // popping.
                    if (Shielded)
                    {
                        leaf.Dissolve();
                        EmitCrumbs(leaf);
                        CountDodged();
                        LeafShattered?.Invoke(PanOf(leaf.X));
                    }
                    else
                        Pop(PopCause.Leaf);
                }
                else if (HitsSeesaw(position, leaf.HitRadius))
                {
                    // Notes that hit the seesaw dissolve too but never count as dodged.
                    leaf.Dissolve();
                    EmitCrumbs(leaf);
                    if (!leaf.IsNote)
                        CountDodged();
                }
                else if (leaf.Y >= leaf.LandingY)
                {
                    leaf.Land();
                    if (!leaf.IsNote)
                        CountDodged();
                }
            }

            // Dissolved or landed leaves stay in the list until their own Finished turns true.
            if (leaf.Finished)
                Leaves.RemoveAt(i);
        }
    }

    /// <summary>
    /// A note falls like a leaf, but only inside the beam, and only one at a
    /// time: the path is a thin strip, so two would come down on top of each
    /// other and there would be nothing to choose.
    /// </summary>
    private void SpawnNote(double dt)
    {
        // While shielded or while a note is still falling, it retries in 5 s rather than waiting a
        // full pause.
        noteTimer -= dt;
        if (noteTimer > 0)
            return;
        bool busy = false;
        foreach (Leaf leaf in Leaves)
            busy |= leaf.IsNote && leaf.State == LeafState.Falling;
        if (Shielded || busy)
        {
            noteTimer = 5;
            return;
        }
        noteTimer = NotePauseMin + rng.NextDouble() * (NotePauseMax - NotePauseMin);
        // 390 is the plank half-length used in HitsSeesaw, so the strip ends 60 px inside each
        // end; with the pivot at x 640 it spans 310 to 970.
        double left = Seesaw.Pivot.X - 390 + 60;
        double right = Seesaw.Pivot.X + 390 - 60;
        double x = left + rng.NextDouble() * (right - left);
        // Notes use size 46, shape 0, white, a value of 55 to 65, and carry their strip.
        Leaves.Add(new Leaf(rng, x, -40, 46, 0, Colors.White, 55 + rng.NextDouble() * 10,
            true, (left, right)));
    }

    private void CollectNote(Leaf note)
    {
        // Collecting resets the shield to the full 15 s rather than adding to what is left.
        ShieldTime = ShieldDuration;
        for (int i = 0; i < 18; i++)
        {
            double angle = rng.NextDouble() * Math.PI * 2;
            double speed = 60 + rng.NextDouble() * 100;
            // 18 sparks fly out in all directions at 60 to 160 px/s.
            Particles.Add(new Particle
            {
                X = note.X, Y = note.Y,
                VelocityX = Math.Cos(angle) * speed,
                VelocityY = Math.Sin(angle) * speed,
                Life = 0.6 + rng.NextDouble() * 0.4, MaxLife = 1.0,
                Size = 1.5 + rng.NextDouble() * 2.0, Gravity = 60,
                Color = SparkColors[rng.Next(SparkColors.Length)],
            });
        }
        NoteCollected?.Invoke(PanOf(note.X));
    }

    /// <summary>
    /// Leaves that land or shatter after the pop do not add to the score.
    /// </summary>
    private void CountDodged()
    {
        if (Phase == GamePhase.Playing)
            Dodged++;
    }

    /// <summary>True if the leaf touches the plank of the seesaw or the cradle of its weight.</summary>
    private bool HitsSeesaw(Point p, double r)
    {
        (double localX, double height) = Seesaw.ToLocal(p);
        if (Math.Abs(localX) <= 390 && height > -8 - r &&
            height < 8 + r)
            return true;
        const double CradleDepth = 22;
        return Math.Abs(localX - Seesaw.WeightPosition) <= 33 + r &&
               height > CradleDepth - r && height < CradleDepth + Seesaw.WeightHeight + r;
    }

    /// <summary>
    /// Records cause, time and position of the pop; BestTime changes only when strictly beaten,
    /// which also flags NewBest.
    /// </summary>
    private void Pop(PopCause cause)
    {
        Bubble.Pop();
        ShieldTime = 0;
        Seesaw.Dragging = false;
        Phase = GamePhase.GameOver;
        Cause = cause;
        PopTime = Time;
        PopPosition = Bubble.Position;
        if (SurvivalTime > BestTime)
        {
            BestTime = SurvivalTime;
            NewBest = true;
        }

        // Soap droplets bursting outward.
        for (int i = 0; i < 22; i++)
        {
            // 22 droplets start on the bubble's rim and fly outward at 120 to 320 px/s.
            double angle = rng.NextDouble() * Math.PI * 2;
            double speed = 120 + rng.NextDouble() * 200;
            Particles.Add(new Particle
            {
                X = PopPosition.X + Math.Cos(angle) * Bubble.Radius,
                Y = PopPosition.Y + Math.Sin(angle) * Bubble.Radius,
                VelocityX = Math.Cos(angle) * speed,
                VelocityY = Math.Sin(angle) * speed,
                Life = 0.5 + rng.NextDouble() * 0.4, MaxLife = 0.9,
                Size = 1.5 + rng.NextDouble() * 2.5, Gravity = 420,
                Color = DropletColors[rng.Next(DropletColors.Length)],
            });
        }
        // Pan from the bubble's x: 640 gives 0, 1280 gives 1.
        BubblePopped?.Invoke((PopPosition.X - Width / 2) / (Width / 2));
    }

    private void EmitCrumbs(Leaf leaf)
    {
        for (int i = 0; i < 7; i++)
        {
            // Angles from -π to 0 point upward on screen, since y grows downward.
            double angle = -Math.PI * rng.NextDouble();
            double speed = 40 + rng.NextDouble() * 80;
            Particles.Add(new Particle
            {
                X = leaf.X, Y = leaf.Y,
                VelocityX = Math.Cos(angle) * speed,
                VelocityY = Math.Sin(angle) * speed,
                Life = 0.4 + rng.NextDouble() * 0.4, MaxLife = 0.8,
                Size = 1.5 + rng.NextDouble() * 2.0, Gravity = 200,
                Color = leaf.Color,
            });
        }
    }

    private void UpdateWildlife(double dt)
    {
        // A flock comes every 10 to 30 s.
        birdTimer -= dt;
        if (birdTimer <= 0)
        {
            birdTimer = 10 + rng.NextDouble() * 20;
            SpawnFlock();
        }

        beeTimer -= dt;
        if (beeTimer <= 0)
        {
            beeTimer = 7 + rng.NextDouble() * 12;
            // At most two bees, and only if there are flowers to visit; the timer re-arms even
            // when none is added.
            if (Bees.Count < 2 && Flowers.Count > 0)
                Bees.Add(new Bumblebee(rng, Flowers, rng.NextDouble() < 0.5, 480));
        }

        butterflyTimer -= dt;
        if (butterflyTimer <= 0)
        {
            butterflyTimer = 10 + rng.NextDouble() * 15;
            if (Butterflies.Count < 2 && Flowers.Count > 0)
            {
                // Some land: on a sheep's back, or just above the lawn to rest
                double resting = Sheep.Count > 0 && rng.NextDouble() < 0.5
                    ? Sheep[rng.Next(Sheep.Count)].GroundY + (rng.NextDouble() - 0.5) * 6
                    : 645 + rng.NextDouble() * 67;
                Butterflies.Add(new Butterfly(rng, Flowers, Sheep, rng.NextDouble() < 0.5, resting, 470));
            }
        }

        for (int i = Birds.Count - 1; i >= 0; i--)
        {
            Bird bird = Birds[i];
            bird.Update(dt, Wind.Value);
            // Same mapping as PanOf, clamped to -1..1.
            double pan = Math.Clamp((bird.X - Width / 2) / (Width / 2), -1, 1);
            if (bird.Chirped)
                BirdChirped?.Invoke(pan, bird.Kind, bird.VoicePitch);
            if (bird.Finished)
                Birds.RemoveAt(i);
        }

        for (int i = Bees.Count - 1; i >= 0; i--)
        {
            Bees[i].Update(dt, Time, Wind.Value);
            if (Bees[i].Finished)
                Bees.RemoveAt(i);
        }

        for (int i = Butterflies.Count - 1; i >= 0; i--)
        {
            Butterflies[i].Update(dt, Time, Wind.Value);
            if (Butterflies[i].Finished)
                Butterflies.RemoveAt(i);
        }

        // Crickets are sound only: a pan of -0.8 to 0.8 and a pitch of 0.94 to 1.06, with no
        // creature on screen.
        cricketTimer -= dt;
        if (cricketTimer <= 0)
        {
            cricketTimer = 6 + rng.NextDouble() * 12;
            CricketChirped?.Invoke(rng.NextDouble() * 1.6 - 0.8, 0.94 + rng.NextDouble() * 0.12);
        }

        bunnyTimer -= dt;
        if (bunnyTimer <= 0)
        {
            bunnyTimer = 15 + rng.NextDouble() * 20;
            // A new group comes only when the lawn has no bunnies.
            if (Bunnies.Count == 0)
                SpawnBunnies();
        }
        for (int i = Bunnies.Count - 1; i >= 0; i--)
        {
            Bunny bunny = Bunnies[i];
            bunny.Update(dt);
            if (bunny.Finished)
                Bunnies.RemoveAt(i);
        }

        // Sheep appear only in ambient mode, and a new band only when at most one sheep remains:
        // half the time one, else two or three.
        if (Ambient)
        {
            sheepTimer -= dt;
            if (sheepTimer <= 0)
            {
                sheepTimer = 20 + rng.NextDouble() * 20;
                if (Sheep.Count <= 1)
                    SpawnSheep(rng.NextDouble() < 0.5 ? 1 : 2 + rng.Next(2));
            }
            for (int i = Sheep.Count - 1; i >= 0; i--)
            {
                Sheep sheep = Sheep[i];
                sheep.Update(dt);
                if (sheep.Bleated)
                    SheepBleated?.Invoke(PanOf(sheep.X), sheep.Depth, sheep.VoicePitch);
                if (sheep.Finished)
                    Sheep.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// A band of sheep across the lawn, walking the same way.  Wool and tint
    /// are taken from <paramref name="count"/> distinct combinations not yet
    /// on the lawn, so no two are alike.
    /// </summary>
    private void SpawnSheep(int count)
    {
        // Two wool kinds times five tints give ten combinations; those already on the lawn are
        // dropped, the rest shuffled, and count is capped by what is left. They start off-screen
        // on the entry side, 150 px apart: walking right, the third stands at -110 - 300 = -410.
        const double Margin = 110;
        int sign = rng.NextDouble() < 0.5 ? 1 : -1;
        // Random distinct combos, stepped out along the lawn so none lands
        // too close to another no matter how they were drawn.
        var combos = Enumerable.Range(0, 2)
            .SelectMany(w => Enumerable.Range(-2, 5).Select(t => (w, t)))
            .Where(c => !this.Sheep.Any(s => s.Wool == c.w && s.Tint == c.t))
            .OrderBy(_ => rng.Next()).ToList();
        for (int i = 0; i < count && i < combos.Count; i++)
        {
            double x = sign > 0 ? -Margin - i * 150 : Width + Margin + i * 150;
            double y = 645 + rng.NextDouble() * 67;
            Sheep.Add(new Sheep(rng, sign, x, y, combos[i].w, combos[i].t, Pond));
        }
    }

    /// <summary>
    /// Shuffles the five tints and takes up to count of them, so a count above 5 yields 5.
    /// </summary>
    private int[] DistinctTints(int count)
        => new[] { -2, -1, 0, 1, 2 }.OrderBy(_ => rng.Next()).Take(Math.Min(count, 5)).ToArray();

    private void SpawnBunnies()
    {
        const double Margin = 30;
        int sign = rng.NextDouble() < 0.5 ? 1 : -1;
        int kind = rng.Next(3);
        // A pair 30% of the time, placed 70 px apart off-screen; with a pond the lawn band reaches
        // y 712, else 700.
        int count = rng.NextDouble() < 0.3 ? 2 : 1;
        int[] tints = DistinctTints(count);
        for (int i = 0; i < count; i++)
        {
            double x = sign > 0 ? -Margin - i * 70 : Width + Margin + i * 70;
            double groundNear = Pond != null ? 712 : 700;
            double y = 645 + rng.NextDouble() * (groundNear - 645);
            // Each must look its own, whatever kind is hopping:
            // ears, muzzle, hind feet.
            int variant = i == 0 ? kind : (kind + 1 + rng.Next(2)) % 3;
            Bunnies.Add(new Bunny(rng, sign, x, y, variant, tints[i], Pond));
        }
        // Keeps bunnies in ascending GroundY order.
        Bunnies.Sort((a, b) => a.GroundY.CompareTo(b.GroundY));
    }

    private void SpawnFlock()
    {
        BirdKind kind = (BirdKind)rng.Next(3);
        // Buzzards always fly alone; other kinds come alone 60% of the time, else in twos or
        // threes.
        int count = kind == BirdKind.Buzzard || rng.NextDouble() < 0.6 ? 1 : 2 + rng.Next(2);
        int sign = rng.NextDouble() < 0.5 ? 1 : -1;
        double height = 70 + rng.NextDouble() * 180;
        var (minSpeed, maxSpeed) = Bird.SpeedRange(kind);
        double speed = minSpeed + rng.NextDouble() * (maxSpeed - minSpeed);
        for (int i = 0; i < count; i++)
        {
            // Followers trail the leader by 45 px each, up to 22 px above or below its height,
            // with speed varied by ±5%.
            double x = sign > 0 ? -40 - i * 45 : Width + 40 + i * 45;
            double y = i == 0 ? 0 : (rng.NextDouble() * 2 - 1) * 22;
            Birds.Add(new Bird(rng, kind, sign, x, height + y, speed * (0.95 + 0.1 * rng.NextDouble()),
                0.8 + rng.NextDouble() * 0.35));
        }
    }

    private void UpdateParticles(double dt)
    {
        for (int i = Particles.Count - 1; i >= 0; i--)
        {
            // Particles whose Update returns false are removed.
            if (!Particles[i].Update(dt))
                Particles.RemoveAt(i);
        }
    }

    private void EmitSplash(Point at, int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Spray angles from 0.15π to 0.85π above the horizontal throw droplets upward from the
            // water.
            double angle = -Math.PI * (0.15 + 0.7 * rng.NextDouble());
            double speed = 50 + rng.NextDouble() * 110;
            Particles.Add(new Particle
            {
                X = at.X, Y = at.Y,
                VelocityX = Math.Cos(angle) * speed,
                VelocityY = Math.Sin(angle) * speed,
                Life = 0.4 + rng.NextDouble() * 0.35, MaxLife = 0.75,
                Size = 1.2 + rng.NextDouble() * 1.6, Gravity = 520,
                Color = DropletColors[1],
            });
        }
    }

    /// <summary>
    /// Maps x to -1..1 across the playfield: 0 gives -1, 640 gives 0, 1280 gives 1, with values
    /// beyond clamped.
    /// </summary>
    private static double PanOf(double x) => Math.Clamp((x - Width / 2) / (Width / 2), -1, 1);
    /// <summary>
    /// t is not clamped here; callers pass values already within 0..1.
    /// </summary>
    private static double Lerp(double a, double b, double t) => a + (b - a) * t;
}
