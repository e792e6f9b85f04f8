/*
 * Describes where an annotation sits: either a named preset spot or free X/Y coordinates, chosen
 * by Mode. The coordinates are measured from the top-left of the frame picked by Anchor, in pixels
 * or, when Relative is set, as fractions of that frame's size. Each property keeps its value
 * independently, so switching Mode preserves both the preset and the coordinates.
 */
using System.ComponentModel;

namespace lanvaRix.Template.Settings;

public class AnnotationPosition
{
    [Category("Allgemein")]
    [DisplayName("Modus")]
    [Description("Voreingestellte Position oder freie Koordinaten")]
    public AnnotationPositionMode Mode { get; set; } = AnnotationPositionMode.Preset;

    [Category("Voreinstellung")]
    [DisplayName("Position")]
    [Description("Standardposition der Annotation – wird verwendet wenn Modus = Preset")]
    public AnnotationPresetPosition Preset { get; set; } = AnnotationPresetPosition.RightTop;

    /// <summary>
    /// Both coordinates start at 0, so switching to Custom without setting them puts the annotation
    /// at the frame's top-left corner.
    /// </summary>
    [Category("Koordinaten")]
    [DisplayName("X")]
    [Description("Horizontaler Abstand der linken oberen Ecke der Annotation vom linken Rand des Bezugsrahmens – wird verwendet wenn Modus = Custom")]
    public double X { get; set; }

    [Category("Koordinaten")]
    [DisplayName("Y")]
    [Description("Vertikaler Abstand der linken oberen Ecke der Annotation vom oberen Rand des Bezugsrahmens – wird verwendet wenn Modus = Custom")]
    public double Y { get; set; }

    [Category("Koordinaten")]
    [DisplayName("Relativ")]
    [Description("Koordinaten als relative Werte (0,0–1,0): 0,75 entspricht 75 % der Breite bzw. Höhe des Bezugsrahmens; sonst absolute Pixel")]
    public bool Relative { get; set; } = false;

    [Category("Koordinaten")]
    [DisplayName("Bezugspunkt")]
    [Description("Bezugsfläche für Koordinaten: gesamtes Chart-Canvas oder nur das Plot-Panel")]
    public AnnotationAnchor Anchor { get; set; } = AnnotationAnchor.ChartCanvas;
}
