using System;
using System.Collections.Generic;

namespace ApplicationLogic.DataObjects.ChartData.DataPoints
{
    /// <summary>
    /// The label of a data point: the values of its label columns.
    /// </summary>
    [Serializable]
    public class DataPointLabel
    {
        public List<object> Values { get; set; } = new List<object>();
    }
}
