/*
 * Computes statistics for numeric columns in one pass through ScanStatistics. The pass tracks
 * minimum, maximum, sum, a running mean and a total of squared deviations. Results are written as
 * formatted text, and also as numbers when the scan reports complete. Subclasses read
 * ThousandsSeparator and CurrencySymbol when they parse text.
 */
using Database.Sets;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Database.Columns;

/// <summary>
/// Base of the number columns. ThousandsSeparator and CurrencySymbol are set by StartWriting and
/// stripped from text before it is parsed. CalcStats gives count, nulls, minimum, maximum, sum,
/// average and spread of the values.
/// </summary>
public abstract class NumberColumnHandler : BaseColumnHandler
{
    /// <summary>
    /// This is compiled once and shared, and matches any run of white space so it can be removed
    /// before parsing.
    /// </summary>
    protected static readonly Regex WhiteSpace = new(@"\s+", RegexOptions.Compiled);

    public string ThousandsSeparator = ",";
    public string CurrencySymbol = "¤";

    protected NumberColumnHandler(string name, DataSet? data, BaseIndexSet index) : base(name, data, index)
    {
    }

    protected NumberColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
    {
    }

    public override ColumnStatistics CalcStats()
    {
        decimal min = decimal.MaxValue, max = decimal.MinValue, sum = 0;
        int valueCount = 0;
        double mean = 0, m2 = 0;
        ColumnStatistics statistics = ScanStatistics(value =>
        {
            decimal number = Convert.ToDecimal(value);
            min = Math.Min(min, number);
            max = Math.Max(max, number);
            sum += number;
            valueCount++;
            // Welford's update: for the values 2 and 4, the mean goes to 2 and then 3, and m2 goes
            // to 0 and then 2, so no squares of large sums are built.
            double delta = (double)number - mean;
            mean += delta / valueCount;
            m2 += delta * ((double)number - mean);
        }, out bool complete);
        if (valueCount == 0)
        {
            statistics.MinValue = statistics.MaxValue = statistics.SumValue = statistics.AvgValue = "<NULL>";
        }
        else
        {
            statistics.MinValue = min.ToString("#,##0");
            statistics.MaxValue = max.ToString("#,##0");
            statistics.SumValue = sum.ToString("#,##0");
            statistics.AvgValue = (sum / valueCount).ToString("#,##0.##");
            // The numeric fields and the spread are set only for a complete scan, while the text
            // fields are set either way.
            if (complete)
            {
                statistics.MinNumber = min;
                statistics.MaxNumber = max;
                statistics.SumNumber = sum;
                statistics.AvgNumber = sum / valueCount;
                statistics.SetSpread(valueCount, m2);
            }
        }
        return statistics;
    }
}
