/*
 * Checks the inserter that picks each column's type from the first records of a new table and then
 * stores further values in that type. GetDynamicInserter takes whether records are text, the
 * culture for parsing, whether empty text counts as null, and the detection depth. Each test
 * creates a fresh table, sets a header, inserts records and calls Finish. It then compares
 * GetDetectedTypes or values read by row index.
 */
using System.Globalization;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.Exceptions;
using DB = ApplicationLogic.DatabaseWrapper.DatabaseWrapper;

namespace ApplicationLogic.Tests;

public class DynamicTableInserterTests
{
    /// <summary>
    /// A database named "test" in the test's own directory, holding one table "t".
    /// </summary>
    private static (DB db, DatabaseWrapper.Table table) NewTable(TempDir dir)
    {
        var db = new DB();
        db.CreateDatabase("test", dir.Path);
        return (db, db.CreateTable("t"));
    }

    [Fact]
    public void TextRecords_TypesDetectedOverDepth_ValuesReadBack()
    {
        using var dir = new TempDir();
        var (_, table) = NewTable(dir);
        // Depth 3 means records one to three decide the types. With emptyAsNull, "" is null rather
        // than text, so flag stays bool and id stays long.
        var inserter = table.GetDynamicInserter(true, CultureInfo.InvariantCulture, emptyAsNull: true, detectionDepth: 3);
        inserter.SetHeader("id", "amount", "day", "name", "flag");
        inserter.InsertRecord(new[] { "1", "2.5", "2024-01-31", "a", "true" });
        inserter.InsertRecord(new[] { "2", "3", "2024-02-01", "b", "" });
        // name gets "7" here, but "a" and "b" have already ruled out numbers, so it stays text.
        // The empty id is stored as DBNull.
        inserter.InsertRecord(new[] { "", "4", "2024-02-02", "7", "false" });
        // This record lies past the depth, so it must fit the detected types; 5.25 fits the
        // decimal column.
        inserter.InsertRecord(new[] { "4", "5.25", "2024-02-03", "d", "true" });
        inserter.Finish();

        Assert.Equal(new[] { typeof(LongColumn), typeof(DecimalColumn), typeof(DateColumn), typeof(TextColumn), typeof(BoolColumn) }, inserter.GetDetectedTypes());
        Assert.Equal(4, table.GetRowCount());
        table.GetAllColumns().ForEach(c => c.StartReading());
        Assert.Equal(2.5m, Convert.ToDecimal(table.GetColumn("amount").GetValueAt(0)));
        Assert.Equal(DBNull.Value, table.GetColumn("id").GetValueAt(2));
        Assert.Equal(4L, Convert.ToInt64(table.GetColumn("id").GetValueAt(3)));
        Assert.Equal(new DateTime(2024, 2, 3), (DateTime)table.GetColumn("day").GetValueAt(3));
    }

    [Fact]
    public void EmptyTextWithoutEmptyAsNull_MakesTextColumn()
    {
        using var dir = new TempDir();
        var (_, table) = NewTable(dir);
        // Without emptyAsNull, "" is a text value, so a column that also saw "1" becomes text.
        var inserter = table.GetDynamicInserter(true, CultureInfo.InvariantCulture, emptyAsNull: false, detectionDepth: 10);
        inserter.SetHeader("n");
        inserter.InsertRecord(new[] { "1" });
        inserter.InsertRecord(new[] { "" });
        inserter.Finish();

        Assert.Equal(new[] { typeof(TextColumn) }, inserter.GetDetectedTypes());
    }

    [Fact]
    public void CultureDecidesDecimalSeparator()
    {
        using var dir = new TempDir();
        var (_, table) = NewTable(dir);
        // de-DE uses '.' for grouping and ',' for decimals, so "1.234,5" is stored as 1234.5.
        var inserter = table.GetDynamicInserter(true, CultureInfo.GetCultureInfo("de-DE"), detectionDepth: 5);
        inserter.SetHeader("v");
        inserter.InsertRecord(new[] { "1.234,5" });
        inserter.Finish();

        table.GetColumn("v").StartReading();
        Assert.Equal(1234.5m, Convert.ToDecimal(table.GetColumn("v").GetValueAt(0)));
    }

    [Fact]
    public void ValueAfterDetectionThatDoesNotFit_IsRefused()
    {
        using var dir = new TempDir();
        var (_, table) = NewTable(dir);
        // With depth 2, the values "1" and "2" fix a LongColumn, and "x" in the third record
        // cannot be stored in it, so InsertRecord throws OAException.
        var inserter = table.GetDynamicInserter(true, CultureInfo.InvariantCulture, detectionDepth: 2);
        inserter.SetHeader("n");
        inserter.InsertRecord(new[] { "1" });
        inserter.InsertRecord(new[] { "2" });

        Assert.Throws<OAException>(() => inserter.InsertRecord(new[] { "x" }));
    }

    [Fact]
    public void ObjectRecords_TypeFromValues_MixedNumbersAsDecimal()
    {
        using var dir = new TempDir();
        var (_, table) = NewTable(dir);
        // false means the records hold objects, so types come from the values themselves and no
        // culture is passed.
        var inserter = table.GetDynamicInserter(false, detectionDepth: 5);
        inserter.SetHeader("n", "t");
        inserter.InsertRecord(new object[] { 1, TimeSpan.FromMinutes(90) });
        // int 1 and decimal 2.5 in the same column make it decimal; the null in t leaves the type
        // taken from the TimeSpan.
        inserter.InsertRecord(new object[] { 2.5m, null! });
        inserter.Finish();

        Assert.Equal(new[] { typeof(DecimalColumn), typeof(TimeColumn) }, inserter.GetDetectedTypes());
        table.GetColumn("t").StartReading();
        // The time column reads back as a DateTime whose TimeOfDay is the 90 minutes that were
        // inserted.
        Assert.Equal(TimeSpan.FromMinutes(90), ((DateTime)table.GetColumn("t").GetValueAt(0)).TimeOfDay);
    }
}
