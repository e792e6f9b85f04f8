/*
 * A chart point with two numbers, each null for empty or non-numeric cells.
 */
using System;

namespace ApplicationLogic.DataObjects.ChartData.DataPoints
{
    [Serializable]
    public class DoubleValueDataPoint : BaseDataPoint
    {
        public double? Value1 { get; set; }
        public double? Value2 { get; set; }
    }
}
