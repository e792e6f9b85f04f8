using ApplicationLogic.DataObjects.ChartData.DataPoints;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ApplicationLogic.DataObjects.ChartData
{
    /// <summary>
    /// A series whose points take their values from 4 columns of the chart's table.
    /// </summary>
    [Serializable]
    public class FourValueColumnDataSeries : BaseDataSeries
    {
        public string ValueColumnName1 { get; set; }
        public string ValueColumnName2 { get; set; }
        public string ValueColumnName3 { get; set; }
        public string ValueColumnName4 { get; set; }

        /// <summary>
        /// Reads up to limit points from the table the reference names.
        /// </summary>
        public IEnumerable<FourValueDataPoint> GetSeriesPoints(Project project, PropertyReference reference, int limit, IProgress<int> progress, CancellationToken token)
        {
            return ReadPoints(project, reference, limit, progress, token, new[] { ValueColumnName1, ValueColumnName2, ValueColumnName3, ValueColumnName4 }, values => new FourValueDataPoint { Value1 = values[0], Value2 = values[1], Value3 = values[2], Value4 = values[3] });
        }
    }
}
