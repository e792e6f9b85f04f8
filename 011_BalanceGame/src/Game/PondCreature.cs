using System.Windows;

namespace BalanceGame.Game;

/// <summary>A stone lying on the pond bed.</summary>
internal sealed record Stone(double X, double Y, double RadiusX, double RadiusY, int Shade, double Rotation)
{
    public const int ShadeCount = 4;
    public Point Center => new(X, Y);
}

/// <summary>A broad beam of light from the sun above.</summary>
internal sealed class LightBeam(double x, double width, double peak, double fadeIn, double hold, double fadeOut, double drift, double age)
{
    /// <summary>
    /// The age argument is a fraction of the whole lifetime. For example, 0.5 with fadeIn 2, hold 4
    /// and fadeOut 2 starts the beam at 4 s, in the middle of its hold.
    /// </summary>
    private double age = age * (fadeIn + hold + fadeOut);

    public double X { get; private set; } = x;
    public double Width { get; } = width;
    public double Intensity
    {
        get
        {
            // The fade ramps from 0 to 1 over fadeIn, holds at 1, then falls back to 0 over
            // fadeOut.
            var a = age < fadeIn ? age / fadeIn : age < fadeIn + hold ? 1 : 1 - (age - fadeIn - hold) / fadeOut;
            return peak * Math.Clamp(a, 0, 1);
        }
    }
    /// <summary>Returns false once faded out.</summary>
    public bool Update(double dt)
    {
        age += dt;
        X += drift * dt;
        return age < fadeIn + hold + fadeOut;
    }
}

/// <summary>An air bubble, rising through the water to burst at the surface.</summary>
internal sealed class RisingBubble
{
    private readonly double speed, phase, startY;
    private double baseX;

    public RisingBubble(Random rng, Point at, double radius)
    {
        X = baseX = at.X;
        Y = startY = at.Y;
        StartRadius = radius;
        speed = 40 + rng.NextDouble() * 30;
        phase = rng.NextDouble() * Math.PI * 2;
    }

    public double X { get; private set; }
    public double Y { get; private set; }
    public double StartRadius { get; }

    /// <summary>Bubbles grow by up to 30% as they rise.</summary>
    public double Radius => StartRadius * (1 + 0.3 * Math.Clamp((startY - Y) / 400, 0, 1));

    /// <summary>Returns false once the bubble has broken the surface.</summary>
    public bool Update(double dt, double time, PondSection section)
    {
        Y -= speed * dt;
        // The slow sway accumulates into baseX, so the bubble wanders off its line.
        baseX += 2 * Math.Sin(time * 0.7 + phase) * dt;
        // The fast wobble is added on top of baseX without accumulating, so it only jiggles the
        // bubble in place.
        X = baseX + 2.5 * Math.Sin(time * 5 + phase);
        // The bubble ends once its top edge, using the grown radius, rises past the surface.
        return Y - Radius > section.SurfaceY(X);
    }
}
