using ApplicationLogic.DataObjects.ChartData.DataPoints;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ApplicationLogic.DataObjects.ChartData
{
    /// <summary>
    /// A series whose points take their value from 1 column of the chart's table.
    /// </summary>
    [Serializable]
    public class SingleValueColumnDataSeries : BaseDataSeries
    {
        public string ValueColumnName { get; set; }

        /// <summary>
        /// Reads up to limit points from the table the reference names.
        /// </summary>
        public IEnumerable<SingleValueDataPoint> GetSeriesPoints(Project project, PropertyReference reference, int limit, IProgress<int> progress, CancellationToken token)
        {
            return ReadPoints(project, reference, limit, progress, token, new[] { ValueColumnName }, values => new SingleValueDataPoint { Value1 = values[0] });
        }
    }
}
