using System.Windows;

namespace BalanceGame.Game;

/// <summary>
/// The soap bubble on the seesaw. It rests on the plank and rolls with the plank's tilt and the
/// wind; the bars at the plank's ends hold it only while the shield is up. Past an end it falls
/// off and drops until it hits the ground, where (like under a leaf) it pops.
/// </summary>
internal sealed class Bubble
{
    public const double Radius = 26;

    /// <summary>Along-plank pull of gravity per unit of sin(angle), px/s².</summary>
    private const double Roll = 420;
    /// <summary>Along-plank push at full wind, px/s².</summary>
    private const double WindPush = 70;
    /// <summary>Rolling drag per second.</summary>
    private const double Drag = 0.8;
    /// <summary>Gravity once off the plank, px/s².</summary>
    private const double Gravity = 900;
    /// <summary>Speed fraction kept when it bounces off an end bar.</summary>
    private const double BarBounce = 0.35;

    /// <summary>Distance of the centre from the plank's middle line: half the plank plus the radius.</summary>
    private static double Lift => Seesaw.Thickness / 2 + Radius;
    /// <summary>Furthest the centre can roll while the end bars hold it.</summary>
    private static double BarStop => Seesaw.Length / 2 - Seesaw.BarrierWidth - Radius;

    private double speed;
    private Vector velocity;

    public BubbleState State { get; private set; }
    /// <summary>Centre of the bubble.</summary>
    public Point Position { get; private set; }
    /// <summary>Signed along-plank position of the centre, measured from the pivot.</summary>
    public double PlankOffset { get; private set; }
    /// <summary>Seconds since the bubble was set on the plank; drives its wobble.</summary>
    public double Age { get; private set; }
    /// <summary>Turn of the film's swirls, radians: drifts slowly and turns with the rolling.</summary>
    public double FilmAngle { get; private set; }

    /// <summary>Sets a fresh bubble at rest on the middle of the plank.</summary>
    public void Reset(Seesaw seesaw)
    {
        State = BubbleState.AtTop;
        PlankOffset = 0;
        speed = 0;
        velocity = default;
        Age = 0;
        Place(seesaw);
    }

    /// <summary>Holds the bubble where it sits on the plank, without moving it along.</summary>
    public void Place(Seesaw seesaw) => Position = seesaw.ToWorld(PlankOffset, -Lift);

    public void Update(double dt, Seesaw seesaw, double wind, bool shielded)
    {
        Age += dt;
        FilmAngle += dt * 0.4;
        switch (State)
        {
            case BubbleState.AtTop:
                // Positive angle lowers the right end, so the bubble rolls towards +along.
                speed += (Roll * Math.Sin(seesaw.Angle) + WindPush * wind) * dt;
                speed *= Math.Exp(-Drag * dt);
                PlankOffset += speed * dt;
                // Rolling without slipping turns the film with it.
                FilmAngle += speed * dt / Radius;
                if (shielded && Math.Abs(PlankOffset) > BarStop)
                {
                    // The bar stops it and sends it back a little.
                    PlankOffset = Math.Sign(PlankOffset) * BarStop;
                    if (PlankOffset * speed > 0) speed *= -BarBounce;
                }
                Place(seesaw);
                if (Math.Abs(PlankOffset) > Seesaw.Length / 2)
                {
                    // Off the end: it leaves with its rolling speed plus the plank's own motion there.
                    State = BubbleState.Falling;
                    velocity = seesaw.Direction * speed + seesaw.VelocityAt(Position);
                }
                break;
            case BubbleState.Falling:
                velocity += new Vector(WindPush * wind, Gravity) * dt;
                Position += velocity * dt;
                break;
        }
    }

    /// <summary>Whether the bottom of an unpopped bubble has reached the ground line.</summary>
    public bool TouchesGround(double groundY) => State != BubbleState.Popped && Position.Y + Radius >= groundY;

    public void Pop()
    {
        State = BubbleState.Popped;
        speed = 0;
        velocity = default;
    }
}
