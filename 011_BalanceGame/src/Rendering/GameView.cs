using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BalanceGame.Audio;
using BalanceGame.Game;

namespace BalanceGame.Rendering;

internal sealed class GameView : FrameworkElement
{
    private readonly GameWorld gameWorld;
    /// <summary>built on the first switch to the ambient scene and reused after.</summary>
    private GameWorld? ambientWorld;
    /// <summary>
    /// Whichever world is currently shown; every input and frame goes to it.
    /// </summary>
    private GameWorld world;
    private readonly SceneRenderer renderer = new();
    private readonly Stopwatch clock = new();
    private AudioEngine? audio;
    /// <summary>
    /// MinValue never matches a real frame time, so the first frame is never treated as a repeat.
    /// </summary>
    private TimeSpan lastRenderingTime = TimeSpan.MinValue;
    /// <summary>
    /// NaN means no frame has been seen yet.
    /// </summary>
    private double lastFrameSeconds = double.NaN;
    /// <summary>disabled forever after a failure rather than retrying a throw every 16 ms.</summary>
    private bool failed, shutDown;
    private bool leftHeld, rightHeld;
    /// <summary>Weight speed at which the slide sound reaches full volume.</summary>
    private const double SlideSoundFullSpeed = 700;
    private const double FrameInterval = 1.0 / 60.0;
    private const double FrameTolerance = 0.004;
    private const double SnapTolerance = 0.001;

    public GameView()
    {
        // Handlers read audio when they fire, so a world wired before Loaded creates the engine
        // still plays sound afterwards.
        world = gameWorld = Wire(new GameWorld(false));

        Width = 1280; Height = 720;
        ClipToBounds = true;
        Focusable = true;
        Cursor = Cursors.None;

        Loaded += (_, _) => Guard(() =>
        {
            // After Shutdown, a later Loaded must not restart frames or audio.
            if (shutDown) return;
            audio ??= new AudioEngine();
            // Removing before adding keeps exactly one handler when Loaded fires more than once.
            CompositionTarget.Rendering -= OnRendering;
            CompositionTarget.Rendering += OnRendering;
            clock.Start();
        });
        // Only stops frames; the audio engine is kept for a later Loaded.
        Unloaded += (_, _) => CompositionTarget.Rendering -= OnRendering;
    }

    /// <summary>Switches between the game and the ambient scene, each with its own world; the game is paused while the ambient scene shows.</summary>
    public void ShowScene(bool ambient)
    {
        if (ambient == world.Ambient) return;
        if (ambient)
        {
            gameWorld.PauseForBreak();
            // Created and wired once, so its sound handlers are never attached twice.
            ambientWorld ??= Wire(new GameWorld(ambient: true));
            ambientWorld.RestartHint();
            world = ambientWorld;
        }
        else world = gameWorld;
        InvalidateVisual();
    }

    private GameWorld Wire(GameWorld w)
    {
        w.BubblePopped += pan => audio?.PlayPop(pan);
        // Thud volume is impact / 1.2, panned 0.6 toward the side the seesaw tilts to, and centred
        // when it is level.
        w.SeesawStopHit += impact => audio?.PlayThud(impact / 1.2, Math.Sign(w.Seesaw.Angle) * 0.6);
        w.BirdChirped += (pan, kind, pitch) => audio?.PlayChirp(pan, kind, pitch);
        w.FishJumped += (pan, _) => audio?.PlayFishJump(pan);
        w.FishSplashed += (pan, size) => audio?.PlaySplash(pan, size);
        w.FrogCroaked += (pan, pitch, ribbit) => audio?.PlayCroak(pan, pitch, ribbit);
        w.FrogPlopped += pan => audio?.PlaySplash(pan, 0.5);
        w.BubbleBurst += (pan, size) => audio?.PlayBlub(pan, size);
        w.NoteCollected += pan => audio?.PlayPling(pan);
        w.LeafShattered += pan => audio?.PlayCrackle(pan);
        w.SheepBleated += (pan, size, pitch) => audio?.PlayBleat(pan, size, pitch);
        w.CricketChirped += (pan, pitch) => audio?.PlayCricket(pan, pitch);
        return w;
    }

    public void HandleKey(Key key, bool repeat)
    {
        Guard(() =>
        {
            switch (key)
            {
                case Key.Left: case Key.Right:
                    // A key repeat is not a fresh press.
                    if (repeat) break;
                    if (key == Key.Left) leftHeld = true; else rightHeld = true;
                    Steer(freshPress: true);
                    break;
                case Key.M:
                    if (audio is not null) audio.Muted = !audio.Muted;
                    break;
                case Key.Pause: case Key.P:
                    world.TogglePause();
                    break;
                case Key.B:
                    ShowScene(!world.Ambient);
                    break;
            }
        });
    }

    public void HandleKeyUp(Key key)
    {
        Guard(() =>
        {
            if (key == Key.Left) leftHeld = false;
            else if (key == Key.Right) rightHeld = false;
            else return;
            Steer(freshPress: false);
        });
    }

    public void ReleaseKeys()
    {
        Guard(() => { leftHeld = rightHeld = false; Steer(false); });
    }

    /// <summary>Reads both keys rather than tracking which physical key changed: a release while the other is still down must yield back to it.</summary>
    private void Steer(bool freshPress) => world.SteerWeight((rightHeld ? 1 : 0) - (leftHeld ? 1 : 0), freshPress);

    public void Shutdown()
    {
        // Set first so that a Loaded arriving afterwards returns early.
        shutDown = true;
        CompositionTarget.Rendering -= OnRendering;
        try { audio?.Dispose(); }
        catch (Exception) { }
    }

    private void OnRendering(object? sender, EventArgs e)
    {
        Guard(() =>
        {
            double seconds;
            if (e is RenderingEventArgs re)
            {
                // The event can fire more than once for the same frame; a repeated frame time must not advance the clock twice.
                if (re.RenderingTime == lastRenderingTime)
                    return;
                lastRenderingTime = re.RenderingTime;
                seconds = re.RenderingTime.TotalSeconds;
            }
            else seconds = clock.Elapsed.TotalSeconds;

            // The first frame only sets the reference: its elapsed time is 0, which the interval
            // check below skips.
            if (double.IsNaN(lastFrameSeconds)) lastFrameSeconds = seconds;
            var elapsed = seconds - lastFrameSeconds;
            // A clock that went backwards only resets the reference, without stepping.
            if (elapsed < 0) { lastFrameSeconds = seconds; return; }
            // Frames arriving faster than about 60 per second are skipped.
            if (elapsed < FrameInterval - FrameTolerance) return;
            // Only a stepped frame moves the reference, so skipped time adds up. At 144 Hz, with
            // frames about 6.9 ms apart, every second frame steps with about 13.9 ms.
            lastFrameSeconds = seconds;

            world.Advance(SnapToSteps(elapsed));
            UpdateAudio();
            InvalidateVisual();
        });
    }

    /// <summary>Rounds a clock measurement that is within a millisecond of a whole number of 1/120 s steps, without moving a genuinely odd interval.</summary>
    private static double SnapToSteps(double dt)
    {
        // For example, 0.0172 s is 2.06 steps, which rounds to 0.01667 and lies 0.5 ms off, so it
        // snaps. 0.0208 s lies 4.1 ms from 0.01667, so it is kept.
        var steps = Math.Round(dt / GameWorld.Step);
        var snapped = steps * GameWorld.Step;
        return Math.Abs(dt - snapped) <= SnapTolerance ? snapped : dt;
    }

    /// <summary>Once a call has failed, stops retrying it and closes the window rather than leaving a frozen canvas.</summary>
    private void Guard(Action action)
    {
        if (failed) return;
        try { action(); }
        catch (Exception)
        {
            // Every later Guard call becomes a no-op, including OnRender.
            failed = true;
            CompositionTarget.Rendering -= OnRendering;
            // Posted to the dispatcher so the close runs after the failing call has unwound, not
            // inside it.
            try { Dispatcher.InvokeAsync(() => { try { Window.GetWindow(this)?.Close(); } catch (Exception) { } }); }
            catch (Exception) { }
        }
    }

    private void UpdateAudio()
    {
        var engine = audio;
        if (engine is null) return;
        var seesaw = world.Seesaw;
        var live = !world.Paused;
        // Slide volume scales linearly with speed, so 350 gives 0.5 and anything at or above 700
        // gives 1. Tilt is position / 390, so 195 gives 0.5.
        engine.Update((float)world.Wind.Value,
            weightSpeed: live ? (float)Math.Min(1, Math.Abs(seesaw.WeightVelocity) / SlideSoundFullSpeed) : 0,
            weightPosition: (float)(seesaw.WeightPosition / 390.0));
        // When the meadow rests and a section exists, its bees are heard instead of the world's.
        var bees = world.MeadowRests && world.Section is not null ? world.Section.Bees : world.Bees;
        for (var i = 0; i < AudioEngine.BeeSlots; i++)
        {
            // Slots without a bee, and all slots while paused, are set silent every frame so a
            // freed slot stops humming.
            if (i >= bees.Count || world.Paused) { engine.SetBee(i, 0, 0, 1); continue; }
            var bee = bees[i];
            var x = bee.Position.X;
            // Bees fade out as they approach the edges of the scene.
            var edgeFade = Math.Clamp(Math.Min(x + 40, 1320 - x) / 120.0, 0, 1);
            var loudness = (bee.Flying ? 1.0 : 0.25) * edgeFade;
            // Faster flight raises the hum slightly.
            var pitch = bee.VoicePitch * (0.95 + Math.Min(bee.Velocity.Length, 140.0) / 140.0 * 0.15);
            // Pan runs from -1 at x = 0 through 0 at x = 640 to 1 at x = 1280.
            engine.SetBee(i, (float)loudness, (float)((x - 640) / 640), (float)pitch);
        }
    }

    protected override void OnRender(DrawingContext drawingContext) => Guard(() =>
        renderer.Draw(drawingContext, world, audio?.Muted ?? true, VisualTreeHelper.GetDpi(this).PixelsPerDip, IsMouseOver ? Mouse.GetPosition(this) : null));

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        e.Handled = true;
        Guard(() =>
        {
            Focus();
            var p = e.GetPosition(this);
            world.PointerDown(p);
            // The second press of a double click also delivers PointerDown before DoubleClick.
            if (e.ClickCount == 2) world.DoubleClick(p);
        });
    }

    protected override void OnMouseMove(MouseEventArgs e) => Guard(() => world.PointerMove(e.GetPosition(this)));
}
