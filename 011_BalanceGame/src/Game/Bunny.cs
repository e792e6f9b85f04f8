using System.Windows;

namespace BalanceGame.Game;

/// <summary>
/// A rabbit crossing the lawn in short hops, now and then sitting up to nibble the grass, and
/// drinking where it comes to water (then turning back, like the sheep). y = GroundY is the
/// baseline the renderer draws relative to.
/// </summary>
internal sealed class Bunny
{
    /// <summary>Length of one hop in seconds; hop length and height are in units of Scale.</summary>
    private const double HopTime = 0.35, HopLength = 14, HopHeight = 8;
    /// <summary>Reach of the nose ahead of the body's centre, in units of Scale.</summary>
    private const double NoseReach = 15;

    private readonly Random rng;
    private readonly IDrinkingWater? pond;
    private double time, hopTime, pauseTimer, walkTimer, stateTimer, lapTimer, twitchTimer, twitchTime = 1;
    private bool hopping;

    public Bunny(Random rng, int direction, double x, double groundY, int fur, int tint,
        IDrinkingWater? pond, double? scale = null)
    {
        this.rng = rng;
        this.pond = pond;
        Direction = direction;
        X = x;
        GroundY = groundY;
        Fur = Math.Clamp(fur, 0, 2);
        Tint = Math.Clamp(tint, -2, 2);
        // Like the sheep, lower on the lawn is nearer and larger: 0.96 at groundY 640, 1.32 at 712.
        Scale = scale ?? (0.8 + (groundY - 640) / 72 * 0.3) * 1.2;
        walkTimer = 3 + rng.NextDouble() * 4;
        twitchTimer = 1 + rng.NextDouble() * 3;
    }

    public int Direction { get; private set; }
    public double X { get; private set; }
    public double GroundY { get; }
    /// <summary>Coat, 0 to 2, and shade within it, -2 to 2.</summary>
    public int Fur { get; }
    public int Tint { get; }
    public double Scale { get; }
    /// <summary>Height of the hop above the ground, px.</summary>
    public double Lift { get; private set; }
    /// <summary>Body lean in degrees: nose up on take-off, down on landing.</summary>
    public double Tilt { get; private set; }
    /// <summary>0 crouched to 1 fully stretched mid-hop.</summary>
    public double Stretch { get; private set; }
    public bool Sitting { get; private set; }
    public bool Drinking { get; private set; }
    /// <summary>How far the head is dipped to nibble or lap, 0 to 1.</summary>
    public double Nibble { get; private set; }
    /// <summary>A quick flick of the ear, 0 to 1.</summary>
    public double EarTwitch { get; private set; }
    public bool Finished => Direction > 0 ? X > GameWorld.Width + Gone : X < -Gone;
    private double Gone => Math.Max(40, 20 * Scale);
    private bool WellOnScreen => X is > 100 and < 1180;

    public void Update(double dt)
    {
        time += dt;
        UpdateTwitch(dt);

        if (Sitting || Drinking)
        {
            // Head down and up while chewing or lapping.
            Nibble = 0.5 + 0.5 * Math.Sin(time * (Drinking ? 9 : 12));
            if (Drinking && (lapTimer -= dt) <= 0)
            {
                lapTimer = 0.5 + rng.NextDouble() * 0.3;
                pond?.AddRipple(new Point(X + Direction * (NoseReach + 2) * Scale, GroundY), 5);
            }
            if ((stateTimer -= dt) > 0) return;
            // After drinking it turns away, so the next hop does not find the same water again.
            if (Drinking) Direction = -Direction;
            Sitting = Drinking = false;
            Nibble = 0;
            walkTimer = 3 + rng.NextDouble() * 4;
            return;
        }

        walkTimer -= dt;
        if (!hopping)
        {
            if ((pauseTimer -= dt) > 0) return;
            // Water is checked before a hop, so it stops at the edge instead of hopping in.
            if (pond != null && pond.Contains(new Point(X + Direction * (NoseReach * Scale + 2), GroundY)))
            {
                Drinking = true;
                stateTimer = 2 + rng.NextDouble() * 2;
                lapTimer = 0.4;
                return;
            }
            if (walkTimer <= 0)
            {
                // Mostly where it can be seen; otherwise it hops on.
                if (WellOnScreen && rng.NextDouble() < 0.6)
                {
                    Sitting = true;
                    stateTimer = 2 + rng.NextDouble() * 3;
                    return;
                }
                walkTimer = 2 + rng.NextDouble() * 3;
            }
            hopping = true;
            hopTime = 0;
        }

        hopTime += dt;
        var t = Math.Min(1, hopTime / HopTime);
        X += Direction * HopLength * Scale * dt / HopTime;
        Lift = HopHeight * Scale * Math.Sin(Math.PI * t);
        Stretch = Math.Sin(Math.PI * t);
        Tilt = -10 * Math.Sin(2 * Math.PI * t);
        if (t < 1) return;
        hopping = false;
        Lift = Stretch = Tilt = 0;
        // A short rest between hops.
        pauseTimer = 0.1 + rng.NextDouble() * 0.3;
    }

    private void UpdateTwitch(double dt)
    {
        if ((twitchTimer -= dt) <= 0)
        {
            twitchTimer = 1.5 + rng.NextDouble() * 4;
            twitchTime = 0;
        }
        // One flick lasts 0.2 s.
        twitchTime += dt;
        EarTwitch = twitchTime < 0.2 ? Math.Sin(Math.PI * twitchTime / 0.2) : 0;
    }
}
