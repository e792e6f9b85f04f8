namespace BalanceGame.Game;

/// <summary>
/// The windsock on the pole. It swings with the wind with some inertia, and
/// the stronger the wind the straighter it streams out, with a flutter along
/// the tube that quickens as the wind picks up.
/// </summary>
internal sealed class Windsock
{
    /// <summary>
    /// Number of tube segments; nodes run from 0 at the ring to Segments at the tail.
    /// </summary>
    public const int Segments = 6;

    public const double SegmentLength = 15;

    /// <summary>
    /// Radius of the tube at the ring; it narrows towards the tail.
    /// </summary>
    public const double MouthRadius = 13;

    /// <summary>
    /// Spring state carried between frames; together with Angle it gives the sock its inertia.
    /// </summary>
    private double angularVelocity;

    /// <summary>
    /// Angle away from straight down, radians; positive swings away to the
    /// right (the direction the wind blows towards).
    /// </summary>
    public double Angle { get; private set; }

    /// <summary>
    /// Phase of the flutter shimmer, accelerating with the wind.
    /// </summary>
    public double FlutterPhase { get; private set; }

    /// <summary>
    /// How taut the cloth currently is; follows the wind strength with a
    /// 0.5 s time constant.
    /// </summary>
    public double Strength { get; private set; }

    /// <summary>
    /// Largest swing away from straight down, just under 85 degrees.
    /// </summary>
    private const double MaxLift = 1.4765485471872026;
    private const double Stiffness = 16;
    private const double Damping = 3.2;

    public void Update(double dt, double wind)
    {
        // Exact exponential smoothing, so the result does not depend on how dt is split. For
        // example, after dt = 0.5 s Strength has closed 1 - e^-1, about 63%, of the gap to |wind|.
        Strength += (Math.Abs(wind) - Strength)
            * (1 - Math.Exp(-dt / 0.5));

        // Target angle grows with the wind and saturates at MaxLift; a
        // damped spring pulls the sock towards it.
        var dragStrength = Math.Min(
            1,
            Math.Pow(Math.Abs(wind), 0.7) * 1.1);
        // dragStrength reaches 1 at |wind| of about 0.87. A wind of exactly 0 gives target 0,
        // straight down.
        var target = Math.Sign(wind) * MaxLift * dragStrength;

        // Velocity is updated first and the angle then uses the new velocity (a semi-implicit
        // Euler step). With stiffness 16 critical damping would be 8, so 3.2 lets the sock
        // overshoot and settle.
        angularVelocity +=
            (Stiffness * (target - Angle) - Damping * angularVelocity) * dt;
        Angle += angularVelocity * dt;

        // 3 rad/s in calm air, up to 17 rad/s at Strength 1.
        FlutterPhase += dt * (3 + 14 * Strength);
    }

    /// <summary>
    /// Angle of one tube segment away from straight down: the sock's angle,
    /// let down further towards the tail the weaker the wind, plus a flutter
    /// that grows towards the tail.
    /// </summary>
    public double SegmentAngle(int index)
    {
        // t runs from 1/6 at the first segment to 1 at the last.
        var t = (index + 1) / (double)Segments;

        var floor = 0.45 * (1 - Strength) * t;
        // The droop moves the angle towards 0 by at most floor and never past it, so a segment
        // never crosses to the other side. At Angle 0, Sign gives 0 and the node stays straight
        // down.
        var node = Angle - Math.Sign(Angle) * Math.Min(Math.Abs(Angle), floor);

        // Amplitude is 0.03 in calm air, peaks at 0.12 near Strength 0.6 and falls back to 0.08 at
        // Strength 1, so a fully taut sock flutters less than a half-filled one.
        var flutter = (0.03 + 0.25 * Strength * (1.2 - Strength)) * t;

        // Each segment lags the one before by 0.9 rad, so the ripple travels towards the tail.
        return node
            + flutter * Math.Sin(FlutterPhase - index * 0.9);
    }

    /// <summary>
    /// Radius of the tube at node i (0 the ring, Segments the tail). The
    /// tube narrows towards the tail, and the tail closes up further the
    /// weaker the wind.
    /// </summary>
    public double RadiusAt(int node)
    {
        var t = node / (double)Segments;
        // At the tail, calm air gives 13 * 0.55 * 0.55, about 3.9. From Strength 0.625 on, mouth
        // is 1 and the tail is 13 * 0.55, about 7.2.
        var mouth = 0.55 + 0.45 * Math.Min(1, Strength * 1.6);
        return MouthRadius * (1 - 0.45 * t) * (1 - (1 - mouth) * t);
    }
}
