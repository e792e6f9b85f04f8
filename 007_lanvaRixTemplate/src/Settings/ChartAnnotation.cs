/*
 * Describes a text annotation: its text, its background and border colors, and a position object
 * that starts at the preset default.
 */
using System.ComponentModel;

namespace lanvaRix.Template.Settings;

public class ChartAnnotation
{
    [Category("Inhalt")]
    [DisplayName("Text")]
    [Description("Anzeigetext der Annotation")]
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Both colors are nullable and start with preset values, so null arises only from explicit
    /// assignment.
    /// </summary>
    [Category("Darstellung")]
    [DisplayName("Hintergrundfarbe")]
    [Description("Hintergrundfarbe der Annotation (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor? BackgroundColor { get; set; } = ChartColor.AnnotationBackground;

    [Category("Darstellung")]
    [DisplayName("Rahmenfarbe")]
    [Description("Rahmenfarbe der Annotation (Alpha-Kanal für Transparenz nutzbar)")]
    public ChartColor? BorderColor { get; set; } = ChartColor.AnnotationBorder;

    [Browsable(false)]
    public AnnotationPosition Position { get; set; } = new();
}
