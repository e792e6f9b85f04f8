/*
 * Stores time-of-day values in a date column by pinning each time to the day after
 * DateTime.MinValue before handing it to the inherited writer, and reads rows back through the
 * index set and reader. The clone methods copy the name and a cloned data set. CalcStats opens
 * reading, scans every row, and closes reading in a finally block.
 */
using Database.IO.Reader;
using Database.Sets;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Database.Columns;

/// <summary>
/// <see cref="DateColumnHandler"/>
/// </summary>
public sealed class TimeColumnHandler : DateColumnHandler
{
	public TimeColumnHandler(string name, BaseIndexSet index, DataSet? data = null) : base(name, index, data) { }

	public TimeColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
	{
	}

	public override BaseColumnHandler Clone()
	{
		TimeColumnHandler clone = new(Name, IndexSet.Clone(), DataSet!.Clone())
		{
			ValueCount = ValueCount,
			IsOriginal = false,
		};
		return clone;
	}

	internal override BaseColumnHandler CloneWithoutIndex()
	{
		TimeColumnHandler clone = new(Name, null!, DataSet!.Clone())
		{
			ValueCount = ValueCount,
			IsOriginal = false,
		};
		return clone;
	}

	public override BaseColumnHandler FromIndexSet(IndexSet set)
	{
		TimeColumnHandler clone = new(Name, set, DataSet!.Clone())
		{
			IsOriginal = false,
		};
		return clone;
	}

	/// <inheritdoc/>
	public override object GetValueAt(int index)
	{
		currentIndex = index+1;
		int referencedIndex = IndexSet.IndexAt(index);

		// An index of -1 means the row has no stored value, so it reads as DBNull without touching
		// the reader.
		if (referencedIndex == -1) return DBNull.Value;
		DateTime time = Reader.ReadAt(referencedIndex);

		return time == NULL_VALUE ? DBNull.Value : time;
	}

	public override void WriteValue(object? value)
	{
		if (value == null || value == DBNull.Value) { base.WriteValue(value); return; }
		//We take the time as normal, set the date to the minimum allowed date, and then add the time
		TimeSpan time = value is DateTime ? ((DateTime)value).TimeOfDay : DateTime.ParseExact(value.ToString()!, DataFormat, CultureInfo.InvariantCulture).TimeOfDay;
		// Example: 13:45:30 becomes 0001-01-02 13:45:30, so every stored value shares one date and
		// compares by time alone.
		DateTime storedTime = DateTime.MinValue.AddDays(1).AddMilliseconds(time.TotalMilliseconds);
		base.WriteValue(storedTime);
	}

	/// <inheritdoc/>
	public override ColumnStatistics CalcStats()
	{
		ColumnStatistics stats = new();
		DateTime Min = DateTime.MaxValue;
		DateTime Max = DateTime.MinValue;
		int CountNull = 0;
		bool AnalysisAborted = false;
		Dictionary<object, int> uniqueValuesCounter = [];

		DateTime before = DateTime.Now;

		StartReading();
		try
		{
			for (int i = 0; i < Count(); i++)
			{
				object nextValue = GetNextValue();

				// Every value is counted, including DBNull, which becomes its own key.
				if (uniqueValuesCounter.TryGetValue(nextValue, out _))
				{
					uniqueValuesCounter[nextValue]++;
				}
				else
				{
					uniqueValuesCounter.Add(nextValue, 1);
				}

				if (nextValue is DateTime date)
				{
					// CompareTo returns -1 or 1 here, so ties keep the current bound.
					Min = date.CompareTo(Min) == -1 ? date : Min;
					Max = date.CompareTo(Max) == 1 ? date : Max;
				}
				else
					CountNull++;
				// When the callback returns true the scan stops early, and TypedValuesComplete
				// stays false.
				if (ParentTable.Database.CancelCallback(i, 0, Count(), before)) { AnalysisAborted = true; break; }
			}
		}
		finally { FinishReading(); }

		// This also holds for an empty column, where both counts are zero.
		if (CountNull == Count())
		{
			stats.MinValue = "<NULL>";
			stats.MaxValue = "<NULL>";
		}
		else
		{
			stats.MinValue = Min.ToString("T");
			stats.MaxValue = Max.ToString("T");
		}
		stats.CountNull = CountNull.ToString("#,###,##0");
		stats.Count = Count();
		if (!AnalysisAborted)
		{
			stats.CountNullValue = CountNull;
			if (CountNull < Count())
			{
				stats.MinTime = Min.TimeOfDay;
				stats.MaxTime = Max.TimeOfDay;
			}
			stats.TypedValuesComplete = true;
		}

		stats.TransformReduceAndSortData(uniqueValuesCounter);

		return stats;
	}
}
