/*
 * A chart point with one number, null for empty or non-numeric cells.
 */
using System;

namespace ApplicationLogic.DataObjects.ChartData.DataPoints
{
    [Serializable]
    public class SingleValueDataPoint : BaseDataPoint
    {
        public double? Value1 { get; set; }
    }
}
