using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ChartData.DataPoints
{
    /// <summary>
    /// A point of a chart series: its values (in the subclasses) and its label.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SingleValueDataPoint))]
    [XmlInclude(typeof(DoubleValueDataPoint))]
    [XmlInclude(typeof(FourValueDataPoint))]
    public abstract class BaseDataPoint
    {
        public DataPointLabel Label { get; set; }
    }
}
