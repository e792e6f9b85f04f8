/*
 * Checks the database's column handlers: writing values through StartWriting, WriteValue and
 * FinishWriting, reading them back, and the statistics CalcStats derives. Each test makes a fresh
 * TestDatabase and a table, and mostly fills columns through Fill, taking null for a missing
 * value; ReadAll then returns the stored values, with DBNull.Value where a null went in. Reading
 * sits between StartReading and FinishReading, and a second StartReading before the finish is
 * refused. Further tests cover text-parsing formats, views over an IndexSet, cancelling a scan
 * through the database, and the exceptions for bad names and values.
 */
using Database.Columns;
using Database.Exceptions;
using Database.Sets;
using System.Globalization;
using static Database.Tests.TestDatabase;

namespace Database.Tests;

public class ColumnTests
{
    [Fact]
    public void EveryColumnType_WritesValuesWithNulls_AndReadsThemBackInOrderAndByIndex()
    {
        using TestDatabase t = new();
        TableHandler table = t.Db.CreateTable("T");
        Guid guid = Guid.NewGuid();
        DateTime date = new(2024, 5, 17);
        // One entry per handler type, each with a value it must store and return unchanged; the
        // time value sits one day after DateTime.MinValue, which is the fixed date time values are
        // kept on.
        var expected = new (string Name, Type Handler, object Value)[]
        {
            ("long", typeof(LongColumnHandler), 42L),
            ("decimal", typeof(DecimalColumnHandler), 12.5m),
            ("text", typeof(StrVariableColumnHandler), "Grüße"),
            ("cached", typeof(CachedStrVariableColumnHandler), "abc"),
            ("date", typeof(DateColumnHandler), date),
            ("time", typeof(TimeColumnHandler), DateTime.MinValue.AddDays(1).AddHours(14).AddMinutes(30)),
            ("bool", typeof(BoolColumnHandler), true),
            ("guid", typeof(GuidColumnHandler), guid),
        };
        // Every column gets the same pattern, value, null, value, which gives three rows.
        foreach (var (name, handler, value) in expected)
            Fill(table, name, handler, value, null, value);

        Assert.Equal(3, table.RowCount);
        foreach (var (name, _, value) in expected)
        {
            BaseColumnHandler column = table.GetColumn(name);
            Assert.Equal([value, DBNull.Value, value], ReadAll(column));
            // After the in-order read, GetValueAt is called out of order (1, 2, then 0), so random
            // access must not depend on the read position.
            column.StartReading();
            Assert.Equal(DBNull.Value, column.GetValueAt(1));
            Assert.Equal(value, column.GetValueAt(2));
            Assert.Equal(value, column.GetValueAt(0));
            column.FinishReading();
            // The data file sits in the table's folder, named relative to the root.
            Assert.Equal(table.ID.ToString(), Path.GetDirectoryName(column.DataSet.RelativePath));
            // The file is found under DataPath by its bare name.
            Assert.True(File.Exists(Path.Combine(table.DataPath, Path.GetFileName(column.DataSet.RelativePath))));
        }
    }

    [Fact]
    public void ColumnRules_DecimalFormat_ExcelDates_Times_AndTextNullMarker()
    {
        using TestDatabase t = new();
        TableHandler table = t.Db.CreateTable("T");

        var dec = (DecimalColumnHandler)table.CreateColumn("d", typeof(DecimalColumnHandler));
        // This format makes '.' the group separator and ',' the decimal mark, so "1.234,5" reads
        // as 1234.5; a blank string is stored as null.
        dec.DataFormat = ".,";
        dec.StartWriting();
        dec.WriteValue("1.234,5");
        dec.WriteValue(" ");
        dec.FinishWriting(true);
        Assert.Equal([1234.5m, DBNull.Value], ReadAll(dec));

        var excel = (DateColumnHandler)table.CreateColumn("x", typeof(DateColumnHandler));
        // In Excel format a number counts days, and its fraction gives the time of day: 2.5 lands
        // at noon, and the whole number 45292 has no time part.
        excel.DataFormat = "Excel";
        excel.StartWriting();
        excel.WriteValue(45292L);
        excel.WriteValue(2.5m);
        excel.FinishWriting(true);
        Assert.Equal([new DateTime(2024, 1, 1), new DateTime(1900, 1, 1, 12, 0, 0)], ReadAll(excel));

        var time = (TimeColumnHandler)table.CreateColumn("time", typeof(TimeColumnHandler));
        // A string is parsed with the pattern, and a DateTime keeps only its time of day; both
        // results are stored on the same fixed date checked below.
        time.DataFormat = "HH:mm:ss";
        time.StartWriting();
        time.WriteValue("14:30:00");
        time.WriteValue(new DateTime(2020, 3, 4, 8, 15, 0));
        time.FinishWriting(true);
        List<object> times = ReadAll(time);
        Assert.Equal([new TimeSpan(14, 30, 0), new TimeSpan(8, 15, 0)], times.Select(v => ((DateTime)v).TimeOfDay));
        Assert.All(times, v => Assert.Equal(new DateTime(1, 1, 2), ((DateTime)v).Date));

        foreach (Type type in new[] { typeof(StrVariableColumnHandler), typeof(CachedStrVariableColumnHandler) })
        {
            var text = (StringColumnHandler)table.CreateColumn(type.Name, type);
            // For both text handlers, a written value equal to NULL_VALUE is stored as null.
            text.NULL_VALUE = "n/a";
            text.StartWriting();
            text.WriteValue("n/a");
            text.WriteValue("x");
            text.FinishWriting(true);
            Assert.Equal([DBNull.Value, "x"], ReadAll(text));
        }
    }

    [Fact]
    public void CalcStats_GivesCountNullsExtremesSumAverageAndSpread()
    {
        using TestDatabase t = new();
        TableHandler table = t.Db.CreateTable("T");
        // With 2, 4, null and 6, Count includes the null (4), while the sum 12 and the average 12
        // / 3 = 4 use only the three numbers.
        var dec = Fill(table, "d", typeof(DecimalColumnHandler), 2m, 4m, null, 6m);

        ColumnStatistics stats = dec.CalcStats();

        Assert.True(stats.TypedValuesComplete);
        Assert.Equal(4, stats.Count);
        Assert.Equal(1, stats.CountNullValue);
        Assert.Equal((2m, 6m, 12m, 4m), (stats.MinNumber, stats.MaxNumber, stats.SumNumber, stats.AvgNumber));
        // The deviations from 4 are −2, 0 and 2, and their squares sum to 8: population variance 8
        // / 3, sample variance 8 / 2 = 4.
        Assert.Equal(8.0 / 3, stats.VariancePopulation!.Value, 10);
        Assert.Equal(4.0, stats.VarianceSample!.Value, 10);

        // The engine's own number handler follows the same rules.
        ColumnStatistics longStats = Fill(table, "l", typeof(LongColumnHandler), 2L, 4L, null, 6L).CalcStats();
        // The long column reports its extremes, sum and average as decimals.
        Assert.Equal((2m, 6m, 12m, 4m, 1), (longStats.MinNumber, longStats.MaxNumber, longStats.SumNumber, longStats.AvgNumber, longStats.CountNullValue));
        Assert.Equal(4.0, longStats.VarianceSample!.Value, 10);

        ColumnStatistics allNull = Fill(table, "n", typeof(DecimalColumnHandler), null, null).CalcStats();
        // With only nulls, MinValue is the "<NULL>" text and MinNumber stays null.
        Assert.Equal(("<NULL>", null), (allNull.MinValue, allNull.MinNumber));
    }

    [Fact]
    public void CalcStats_FoldsValuesUnderFivePercentIntoOneRestGroupWithPreview()
    {
        using TestDatabase t = new();
        TableHandler table = t.Db.CreateTable("T");
        // 100 values: A 60, B 30, C 4, D 3, E 2 and one null. Since 5 % of 100 is 5, only A and B
        // reach groups of their own.
        var values = Enumerable.Repeat<object?>("A", 60).Concat(Enumerable.Repeat<object?>("B", 30))
            .Concat(Enumerable.Repeat<object?>("C", 4)).Concat(Enumerable.Repeat<object?>("D", 3))
            .Concat(Enumerable.Repeat<object?>("E", 2)).Append(null).ToArray();
        ColumnStatistics stats = Fill(table, "s", typeof(CachedStrVariableColumnHandler), values).CalcStats();

        Assert.Equal(["A", "B", "<!R!>"], stats.Groups.Select(g => g.Key));
        ColumnGroup rest = stats.Groups[2];
        // The rest group counts the 10 values of C, D, E and the null, and previews them by
        // falling count, so the single "<NULL>" comes last.
        Assert.Equal(10, rest.Amount);
        Assert.Equal([("C", 4), ("D", 3), ("E", 2), ("<NULL>", 1)], rest.PreviewValues!);
        // The rest group's Value holds the keys of the groups kept above it.
        Assert.Equal(new List<object> { "A", "B" }, (List<object>)rest.Value);
        // RestCount 4 is the number of distinct values folded into the rest; CountDistinct 6
        // counts the null alongside A to E.
        Assert.Equal((4, 6, 1, 1), (stats.RestCount, stats.CountDistinct, stats.MinTextLength, stats.MaxTextLength));
        Assert.Equal(("A", "E"), (stats.MinValue, stats.MaxValue));

        // A single value under 5 % stays a rest group of its own, without preview.
        ColumnStatistics single = Fill(table, "b", typeof(BoolColumnHandler),
            Enumerable.Repeat<object?>(true, 30).Append(false).ToArray()).CalcStats();
        // One false among 31 values is about 3.2 %, under the limit; as the only such value it
        // forms the rest group alone, with false as its Value.
        Assert.Equal(("<!R!>", 1, false), (single.Groups[1].Key, single.Groups[1].Amount, single.Groups[1].Value));
        Assert.Null(single.Groups[1].PreviewValues);
        Assert.Equal((30, 1), (single.CountTrue, single.CountFalse));
    }

    [Fact]
    public void View_FromIndexSet_CountsAndReadsOnlyItsRows()
    {
        using TestDatabase t = new();
        TableHandler table = t.Db.CreateTable("T");
        var column = Fill(table, "l", typeof(LongColumnHandler), 10L, 11L, 12L, 13L);

        // Index -1 lies outside the column and reads as DBNull; the order 3 then 1 is kept, so the
        // set reports itself unsorted.
        BaseColumnHandler view = column.FromIndexSet(new IndexSet([3, 1, -1]));
        t.Db.CreateTable("V").AddColumn(view);

        Assert.Equal(3, view.Count());
        Assert.False(view.IndexSet.IsSorted);
        Assert.Equal([13L, 11L, DBNull.Value], ReadAll(view));
    }

    [Fact]
    public void Cancel_StopsAScanUntilOperationsResume()
    {
        using TestDatabase t = new();
        TableHandler table = t.Db.CreateTable("T");
        var column = Fill(table, "d", typeof(DecimalColumnHandler), 1m, 2m, 3m, 4m, 5m);
        List<int> progress = [];
        // Modulo 1 makes the callback fire for every row the scan handles.
        t.Db.Modulo = 1;
        t.Db.RegisterCancelCallback((handled, written, total, seconds) => progress.Add(handled));

        // Cancelling before the scan stops it after the first callback, with handled 0 and one
        // value grouped, and leaves no sum.
        t.Db.CancelOperation();
        ColumnStatistics stopped = column.CalcStats();
        Assert.False(stopped.TypedValuesComplete);
        Assert.Null(stopped.SumNumber);
        Assert.Equal(1, stopped.Groups.Sum(g => g.Amount));
        Assert.Equal([0], progress);

        t.Db.ResumeOperations();
        ColumnStatistics full = column.CalcStats();
        Assert.True(full.TypedValuesComplete);
        Assert.Equal(15m, full.SumNumber);
        // progress is never cleared: one call from the cancelled scan plus five for the five rows
        // gives 6.
        Assert.Equal(6, progress.Count);
    }

    [Fact]
    public void Errors_DuplicateAndMissingColumns_AndUnreadableValues()
    {
        using TestDatabase t = new();
        TableHandler table = t.Db.CreateTable("T");
        table.CreateColumn("a", typeof(LongColumnHandler));

        // The exception carries both the column and the table name.
        var duplicate = Assert.Throws<DuplicateColumnException>(() => table.CreateColumn("a", typeof(BoolColumnHandler)));
        Assert.Equal(("a", "T"), (duplicate.ColumnName, duplicate.TableName));
        table.CreateColumn("a2", typeof(LongColumnHandler));
        // Renaming onto a name already in use is refused the same way as creating one.
        Assert.Throws<DuplicateColumnException>(() => table.RenameColumn("a", "a2"));
        var missing = Assert.Throws<ColumnNotFoundException>(() => table.GetColumn("zz"));
        Assert.Equal(("zz", "T"), (missing.ColumnName, missing.TableName));
        Assert.Throws<ColumnNotFoundException>(() => table.GetColumnConnector("a2", "zz"));

        var dec = table.CreateColumn("d", typeof(DecimalColumnHandler));
        dec.StartWriting();
        dec.WriteValue(1m);
        var write = Assert.Throws<WriteException>(() => dec.WriteValue("abc"));
        // Row is zero-based: the refused "abc" was the second write.
        Assert.Equal(("d", 1), (write.ColumnName, write.Row));
        dec.FinishWriting(false);

        var code = table.CreateColumn("c", typeof(Str16ColumnHandler));
        code.StartWriting();
        // The Str16 handler refuses a 17-character string.
        Assert.Throws<WriteException>(() => code.WriteValue(new string('x', 17)));
        code.FinishWriting(false);

        // Reading an unwritten column names the missing data set; a second start is refused.
        Assert.Throws<NullReferenceException>(() => table.GetColumn("a2").StartReading());
        var l = Fill(table, "l", typeof(LongColumnHandler), 1L);
        l.StartReading();
        Assert.Throws<IOException>(() => l.StartReading());
        l.FinishReading();
    }

    [Fact]
    public void TextNumbersAndFlags_AreParsedWithSeparatorsAndWords()
    {
        using TestDatabase t = new();
        TableHandler table = t.Db.CreateTable("T");
        var number = (LongColumnHandler)table.CreateColumn("l", typeof(LongColumnHandler));
        // The invariant culture reads ',' as a group separator, so "1,234,567" becomes 1234567;
        // the empty string becomes null.
        number.SetCulture(CultureInfo.InvariantCulture);
        number.StartWriting();
        number.WriteValue("1,234,567");
        number.WriteValue("");
        number.FinishWriting(true);
        Assert.Equal([1234567L, DBNull.Value], ReadAll(number));

        // Words and digits are both accepted: "Yes" and "TRUE" give true, "0" gives false, and the
        // empty string gives null.
        var flag = Fill(table, "b", typeof(BoolColumnHandler), "Yes", "0", "TRUE", "");
        Assert.Equal([true, false, true, DBNull.Value], ReadAll(flag));
    }
}
