using ApplicationLogic.DataObjects.ChartData.DataPoints;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ApplicationLogic.DataObjects.ChartData
{
    /// <summary>
    /// A series whose points take their values from 2 columns of the chart's table.
    /// </summary>
    [Serializable]
    public class DoubleValueColumnDataSeries : BaseDataSeries
    {
        public string ValueColumnName1 { get; set; }
        public string ValueColumnName2 { get; set; }

        /// <summary>
        /// Reads up to limit points from the table the reference names.
        /// </summary>
        public IEnumerable<DoubleValueDataPoint> GetSeriesPoints(Project project, PropertyReference reference, int limit, IProgress<int> progress, CancellationToken token)
        {
            return ReadPoints(project, reference, limit, progress, token, new[] { ValueColumnName1, ValueColumnName2 }, values => new DoubleValueDataPoint { Value1 = values[0], Value2 = values[1] });
        }
    }
}
