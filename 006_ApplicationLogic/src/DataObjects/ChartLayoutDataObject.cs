/*
 * Describes how a chart is drawn: its title, kind, axis titles, Y value format and legend, plus
 * one layout per series in SeriesLayouts, which starts as an empty list rather than null.
 */
using System;
using System.Collections.Generic;

namespace ApplicationLogic.DataObjects
{
    [Serializable]
    public class ChartLayoutDataObject : BaseDataObject
    {
        public Guid GlobalID { get; set; }

        public string ChartTitle { get; set; }

        public ChartType ChartType { get; set; }

        public string XAxisTitle { get; set; }

        public string YAxisTitle { get; set; }

        public string YAxisFormat { get; set; }

        public bool ShowLegend { get; set; }

        public string LegendTitle { get; set; }

        public List<DataSeriesLayoutDataObject> SeriesLayouts { get; set; } = new List<DataSeriesLayoutDataObject>();

        public ChartLayoutDataObject()
        {
        }
    }
}
