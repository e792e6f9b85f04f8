using ApplicationLogic.DataObjects.ChartData.DataPoints;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ApplicationLogic.DataObjects.ChartData
{
    [Serializable]
    public class SingleValueColumnDataSeries : BaseDataSeries
    {
        public string ValueColumnName { get; set; }

        /// <summary>
        /// Reads up to limit points from the table the reference names.
        /// </summary>
        public IEnumerable<SingleValueDataPoint> GetSeriesPoints(Project project, PropertyReference reference, int limit, IProgress<int> progress, CancellationToken token)
        {
            throw new NotImplementedException();
        }
    }
}
