using ApplicationLogic.DataObjects.ChartData.DataPoints;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ApplicationLogic.DataObjects.ChartData
{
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
            throw new NotImplementedException();
        }
    }
}
