/*
 * Describes how one chart series is drawn: its name, shown name, type, color, and its legend and
 * visibility flags.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects
{
    [Serializable]
    public class DataSeriesLayoutDataObject : BaseDataObject
    {
        public Guid GlobalID { get; set; }

        public string SeriesName { get; set; }

        public string SeriesDisplayName { get; set; }

        public ChartSeriesType SeriesType { get; set; }

        /// <summary>
        /// The color is not written to XML; SeriesColorArgb carries it instead.
        /// </summary>
        [XmlIgnore]
        public Color SeriesColor { get; set; }

        /// <summary>The stored form of SeriesColor (ARGB).</summary>
        public int SeriesColorArgb
        {
            // The ARGB round trip keeps the color's value but not the name of a named color.
            get => SeriesColor.ToArgb();
            set => SeriesColor = Color.FromArgb(value);
        }

        public bool ShowInLegend { get; set; }

        public bool Hidden { get; set; }

        public DataSeriesLayoutDataObject()
        {
        }
    }
}
