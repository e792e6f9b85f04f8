/*
 * A chart point with four numbers from a four-value series, each null for unusable cells.
 */
using System;

namespace ApplicationLogic.DataObjects.ChartData.DataPoints
{
    [Serializable]
    public class FourValueDataPoint : BaseDataPoint
    {
        public double? Value1 { get; set; }
        public double? Value2 { get; set; }
        public double? Value3 { get; set; }
        public double? Value4 { get; set; }
    }
}
