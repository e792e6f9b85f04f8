/*
 * Wraps a Color so XmlSerializer writes it as the element's text. The implicit conversions let
 * callers pass either type.
 */
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace OAAppFrame.GeneralTypes
{
    /// <summary>
    /// A System.Drawing.Color that XmlSerializer can write: stored as its ARGB value in hex
    /// ("FFABC5AB").
    /// </summary>
    public class SerializableColor
    {
        [XmlIgnore]
        public Color Color { get; set; }

        [XmlText]
        public string Argb
        {
            // X8 pads to eight hex digits, so opaque red gives "FFFF0000".
            get { return Color.ToArgb().ToString("X8", CultureInfo.InvariantCulture); }
            // HexNumber parsing accepts values above int.MaxValue as negative ints, so alpha FF
            // round-trips.
            set { Color = Color.FromArgb(int.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture)); }
        }

        public SerializableColor()
        {
        }

        public SerializableColor(Color color)
        {
            Color = color;
        }

        /// <summary>
        /// A null wrapper converts to Color.Empty.
        /// </summary>
        public static implicit operator Color(SerializableColor value) => value?.Color ?? Color.Empty;

        public static implicit operator SerializableColor(Color value) => new SerializableColor(value);
    }
}
