/*
 * Reads the points of a chart series from a database table. ReadPoints is an iterator, so nothing
 * happens until it is enumerated. It then finds the table through GetTable, opens every value and
 * label column, and walks the rows up to the limit. Each row's value cells go through ToNumber and
 * into the subclass's point factory. Label cells keep their raw values, with DBNull turned into
 * null. Every column is finished in the finally block, whether the loop ends, stops early or
 * throws.
 */
using ApplicationLogic.DataObjects.ChartData.DataPoints;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DatabaseWrapper.Columns;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ChartData
{
    /// <summary>
    /// A series of a chart: which columns of the chart's table give its values and labels. The
    /// table is the one the chart's reference names (a table result, or a table property).
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SingleValueColumnDataSeries))]
    [XmlInclude(typeof(DoubleValueColumnDataSeries))]
    [XmlInclude(typeof(FourValueColumnDataSeries))]
    public abstract class BaseDataSeries
    {
        /// <summary>
        /// A null list is read as no label columns.
        /// </summary>
        public List<string> LabelColumnNames { get; set; } = new List<string>();

        /// <summary>
        /// Reads the first limit rows of the referenced table: per row the value columns (as
        /// numbers; null for empty cells and values that are no number) and the label columns.
        /// Progress reports the rows read; cancelling ends the reading with
        /// OperationCanceledException.
        /// </summary>
        protected IEnumerable<T> ReadPoints<T>(Project project, PropertyReference reference, int limit, IProgress<int> progress, CancellationToken token, string[] valueColumnNames, Func<double?[], T> createPoint) where T : BaseDataPoint
        {
            Table table = GetTable(project, reference);
            if (table == null)
            {
                yield break;
            }
            // The order of the value columns follows valueColumnNames, so index i of the array
            // passed to createPoint comes from the i-th named column.
            List<BaseColumn> valueColumns = valueColumnNames.Select(name => table.GetColumn(name)).ToList();
            List<BaseColumn> labelColumns = (LabelColumnNames ?? new List<string>()).Select(name => table.GetColumn(name)).ToList();
            List<BaseColumn> allColumns = valueColumns.Concat(labelColumns).ToList();
            // Every column is started before any cell is read, and each is finished again in the
            // finally block below.
            allColumns.ForEach(column => column.StartReading());
            try
            {
                // The row count is clamped to the range from 0 to the table size: a limit of -3
                // reads 0 rows, and a limit of 100 on a 40-row table reads 40.
                int rows = Math.Min(Math.Max(limit, 0), table.GetRowCount());
                for (int row = 0; row < rows; row++)
                {
                    // Cancellation is checked between rows, so a point already yielded is never
                    // cut off.
                    token.ThrowIfCancellationRequested();
                    T point = createPoint(valueColumns.Select(column => ToNumber(column.GetValueAt(row))).ToArray());
                    point.Label = new DataPointLabel
                    {
                        Values = labelColumns.Select(column => column.GetValueAt(row) is var value && value is DBNull ? null : value).ToList()
                    };
                    // Reports the number of rows read so far, such as 1 after the first row.
                    progress?.Report(row + 1);
                    yield return point;
                }
            }
            finally
            {
                allColumns.ForEach(column => column.FinishReading());
            }
        }

        private static Table GetTable(Project project, PropertyReference reference)
        {
            if (project?.Database == null || reference == null || reference.IsNullReference)
            {
                return null;
            }
            // The table result's name comes first; only when there is none does the table property
            // give the name.
            string tableName = (reference.GetCorrespondingResult(project) as TableReferenceResult)?.TableName
                ?? (reference.GetCorrespondingProperty(project) as TableReferenceDataObject)?.TableName;
            // A blank name or a table the database lacks gives null, and ReadPoints then yields no
            // points.
            if (string.IsNullOrWhiteSpace(tableName) || !project.Database.TableExists(tableName))
            {
                return null;
            }
            return project.Database.GetTable(tableName);
        }

        private static double? ToNumber(object value)
        {
            switch (value)
            {
                case null:
                case DBNull:
                    return null;
                // A DateTime becomes an OLE Automation date in days: noon on 1 Jan 1900 gives 2.5.
                case DateTime moment:
                    return moment.ToOADate();
                // A TimeSpan becomes days: 6 hours gives 0.25.
                case TimeSpan time:
                    return time.TotalDays;
                case string text:
                    // The parse uses invariant culture without thousands separators: "1.5" gives
                    // 1.5, "1e3" gives 1000, and "1,5" gives null.
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : null;
                case IConvertible convertible:
                    try
                    {
                        // This covers the other convertible values, such as int or decimal; a bool
                        // gives 1 or 0.
                        return convertible.ToDouble(CultureInfo.InvariantCulture);
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                    {
                        // A value that refuses conversion, such as a char, gives null instead of
                        // stopping the series.
                        return null;
                    }
                default:
                    return null;
            }
        }
    }
}
