using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ChartData
{
    /// <summary>
    /// A series of a chart: which columns of the chart's table give its values and labels.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SingleValueColumnDataSeries))]
    [XmlInclude(typeof(DoubleValueColumnDataSeries))]
    [XmlInclude(typeof(FourValueColumnDataSeries))]
    public abstract class BaseDataSeries
    {
        public List<string> LabelColumnNames { get; set; } = new List<string>();
    }
}
