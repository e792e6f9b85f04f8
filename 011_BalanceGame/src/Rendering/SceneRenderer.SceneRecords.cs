using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BalanceGame.Rendering;

internal sealed partial class SceneRenderer
{
    private readonly partial record struct Blade;

    /// <summary>
    /// A flower in the grass: where it stands, and the brush its petals
    /// are painted with.
    /// </summary>
    private readonly record struct Flower(Point Position, Brush Petals);

    /// <summary>
    /// One streak drifting across the scene: its offset, height and speed.
    /// </summary>
    private readonly record struct Streak(double Offset, double Y, double Speed);

    /// <summary>
    /// How a range looks: the window of heights its peaks are drawn in,
    /// the depth of its snow caps, and the tints of its body, shade, snow
    /// and snow shade.
    /// </summary>
    private sealed record RangeStyle(
        double MinPeakY,
        double MaxPeakY,
        double SnowDepth,
        string Body,
        string Shade,
        string Snow,
        string SnowShade);

    /// <summary>
    /// A tall reed standing in the wetland: the point it grows from, its
    /// height, whether it carries a head, and the phase of its sway.
    /// </summary>
    private sealed record Reed(Point Base, double Height, bool HasHead, double Phase);

    /// <summary>
    /// A wetland bush: the point it stands on, the leaf clusters it is
    /// made of, and the phase of its sway.
    /// </summary>
    private sealed record Bush(Point Base, (double X, double Y, double Radius, int Shade)[] Blobs, double Phase);

    /// <summary>
    /// The look of a flower: its petal shape and brush, and the radius and
    /// brush of its centre.
    /// </summary>
    private sealed record FlowerLook(
        Geometry Petals,
        Brush PetalBrush,
        double CentreRadius,
        Brush CentreBrush);

    /// <summary>
    /// One wave component: its direction, phase, wavelength and speed.
    /// </summary>
    private sealed record Wavelet(double U, double V, double Phase, double Length, double Speed);
}
