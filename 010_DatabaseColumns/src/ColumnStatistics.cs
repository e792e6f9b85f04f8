/*
 * Collects summary figures for a column, both as display strings defaulting to "--" and as typed
 * nullable values filled by the column handlers. SetSpread turns a count and a sum of squared
 * deltas into variance and standard deviation. TransformReduceAndSortData splits a value-to-count
 * table into frequent groups and a combined rest group. Count must be set before the split,
 * because each share is measured against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Database.Columns;

public sealed class ColumnStatistics
{
    /// <summary>
    /// Stays -1 until the split runs, and TotalGroupsCount reports 0 in that case.
    /// </summary>
    private int _totalGroupsCount = -1;

    public List<ColumnGroup> Groups = null!;
    public List<ColumnGroup> GroupsCutoff = null!;
    public int Count;

    public string MinValue = "--";
    public string MaxValue = "--";
    public string AvgValue = "--";
    public string SumValue = "--";
    public string CountNull = "--";

    public int RestCount;
    public int CountDistinct;
    public bool TypedValuesComplete;

    public decimal? MinNumber;
    public decimal? MaxNumber;
    public decimal? SumNumber;
    public decimal? AvgNumber;
    public double? VariancePopulation;
    public double? StdDevPopulation;
    public double? VarianceSample;
    public double? StdDevSample;

    public DateTime? MinDate;
    public DateTime? MaxDate;
    public TimeSpan? MinTime;
    public TimeSpan? MaxTime;
    public int? MinTextLength;
    public int? MaxTextLength;
    public int? CountFalse;
    public int? CountTrue;
    public int CountNullValue;


    public string CountFormatted => Count.ToString("###,###,##0");
    public int TotalGroupsCount => _totalGroupsCount > 0 ? _totalGroupsCount : 0;
    public int ThresholdGroupsCutoff => _threshGroupsCutoff;

    public const double GroupCutoff = 0.05;
    private const int _threshGroupsCutoff = 100_000;

    /// <summary>
    /// Population figures divide by n and sample figures by n - 1, so a single value gives only
    /// population variance 0. For a sum of 2 over 2 values, population variance is 1 and sample
    /// variance is 2, with a sample deviation of about 1.414. NaN or infinite results are left
    /// unset, and an exception clears all four.
    /// </summary>
    public void SetSpread(int valueCount, double sumSquaredDeltas)
    {
        try
        {
            if (valueCount < 1)
                return;

            // Rounding in the accumulated sum can leave a tiny negative number, which would make
            // Sqrt return NaN.
            if (sumSquaredDeltas < 0)
                sumSquaredDeltas = 0;

            double variancePopulation = sumSquaredDeltas / valueCount;
            if (IsRealNumber(variancePopulation))
            {
                VariancePopulation = variancePopulation;

                double stdDevPopulation = Math.Sqrt(variancePopulation);
                if (IsRealNumber(stdDevPopulation))
                    StdDevPopulation = stdDevPopulation;
            }

            if (valueCount > 1)
            {
                double varianceSample = sumSquaredDeltas / (valueCount - 1);
                if (IsRealNumber(varianceSample))
                {
                    VarianceSample = varianceSample;

                    double stdDevSample = Math.Sqrt(varianceSample);
                    if (IsRealNumber(stdDevSample))
                        StdDevSample = stdDevSample;
                }
            }
        }
        catch
        {
            VariancePopulation = null;
            StdDevPopulation = null;
            VarianceSample = null;
            StdDevSample = null;
        }
    }

    private static bool IsRealNumber(double value) => !double.IsNaN(value) && !double.IsInfinity(value);

    public void TransformReduceAndSortData(Dictionary<object, int> data)
    {
        CountDistinct = data.Count;
        List<ColumnGroup> columnGroups = [];
        List<ColumnGroup> columnGroupsMain = [];
        int rest_count = 0;
        int groups_count = 0;
        List<object> lastrest = [];
        int lastsigle_amount = 0;
        object lastsingle = null!;
        string sKey = "";

        List<(string, int)>? previewvalues = [];
        _totalGroupsCount = 0;
        foreach (KeyValuePair<object, int> entry in data.OrderByDescending(entry => entry.Value))
        {
            // Values under 5 percent of Count go to the rest. With Count 100 and counts A 60, B
            // 30, C 6, D 3 and E 1, groups A, B and C stand alone. D and E form a rest of 4, with
            // RestCount 2.
            if (((double)entry.Value / Count) < GroupCutoff)
            {
                rest_count += entry.Value;
                sKey = entry.Key == DBNull.Value ? "<NULL>" : entry.Key.ToString()!;
                lastsigle_amount = entry.Value;
                lastsingle = entry.Key;
                // Entries arrive in descending order, so the preview holds the ten most frequent
                // rest values.
                if (groups_count < 10)
                {
                    previewvalues.Add((sKey, lastsigle_amount));
                }
                groups_count++;

                // GroupsCutoff keeps at most 100000 rest entries, each with its own count.
                if (columnGroupsMain.Count < _threshGroupsCutoff)
                {
                    columnGroupsMain.Add(new(sKey, entry.Value, entry.Key));
                }
            }
            else
            {
                string sKey2 = entry.Key == DBNull.Value ? "<NULL>" : entry.Key.ToString()!;
                columnGroups.Add(new(sKey2, entry.Value, entry.Key));
                lastrest.Add(entry.Key);
            }
            _totalGroupsCount++;
        }
        // The rest entry's Value is the list of keys of the groups at or above the cutoff. With a
        // single rest value, the entry carries that value and its count instead. No rest entry is
        // added when nothing falls under the cutoff.
        if (groups_count > 1)
            columnGroups.Add(new("<!R!>", rest_count, lastrest, previewvalues));
        if (groups_count == 1)
            columnGroups.Add(new("<!R!>", lastsigle_amount, lastsingle, null));
        RestCount = groups_count;
        Groups = columnGroups;
        GroupsCutoff = columnGroupsMain;
    }
}
