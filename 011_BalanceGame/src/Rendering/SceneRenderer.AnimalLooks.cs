/*
 * Private immutable records for the scene renderer, each bundling the geometries, brushes and pens
 * that describe how one kind of animal is drawn.
 */
using System.Windows;
using System.Windows.Media;

namespace BalanceGame.Rendering;

internal sealed partial class SceneRenderer
{
    /// <summary>
    /// Pairs a shape with the brush that fills it.
    /// </summary>
    private sealed record BodyPart(Geometry Shape, Brush Fill);

    private sealed record BirdLook(double Size, BodyPart[] Body, Point Shoulder, Geometry Wing, Brush WingBrush,
        Brush FarWingBrush, BodyPart WingTip, Pen Outline);

    private sealed record BunnyFur(Brush Main, Brush Dark);

    private sealed record ButterflyLook(Brush Fore, Brush Hind, Brush FarFore, Brush FarHind, Brush Spot);
}
