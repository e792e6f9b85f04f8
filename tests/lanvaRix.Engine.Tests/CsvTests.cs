/*
 * Tests the CSV import and export in lanvaRix.Data on semicolon-separated content. A preview reads
 * headers and rows, respecting quotes. Type detection picks one SeriesDataType per column, import
 * builds typed series, and export followed by a second import must give the same names, types and
 * values. The second test covers how blank, duplicate and missing headers are named, and what type
 * a mixed column gets.
 */
using System.Globalization;
using lanvaRix.Data;

namespace lanvaRix.Engine.Tests;

public class CsvTests
{
    /// <summary>
    /// Invariant culture makes "1.5" a decimal with a dot, whatever the machine's culture.
    /// </summary>
    private static readonly CsvImportOptions Options = new() { Culture = CultureInfo.InvariantCulture };

    private static string WriteCsv(string content)
    {
        var path = Path.Combine(TestData.TempDir(), "daten.csv");
        File.WriteAllText(path, content);
        return path;
    }

    [Fact]
    public void Csv_PreviewDetectImport_AndExportReadsBack()
    {
        // The quoted "B;b" keeps its semicolon as one value. Row C leaves Menge blank. Dates come
        // both as 2024-01-31 and as 29.02.2024, a leap day.
        var path = WriteCsv("Name;Menge;Preis;Datum\nA;1;1.5;2024-01-31\n\"B;b\";2;2.25;29.02.2024\nC;;3;2024-03-31\n");

        var (headers, rows) = CsvDataImporter.ReadPreview(path, Options);
        Assert.Equal(["Name", "Menge", "Preis", "Datum"], headers);
        Assert.Equal(["A", "B;b", "C"], rows.Select(r => r[0]));

        var (names, types) = CsvDataImporter.DetectTypes(path, Options);
        // Menge is still Int64 despite the blank cell, Preis holds 1.5, 2.25 and 3 and becomes
        // Decimal, and both date forms together give DateTime.
        Assert.Equal([SeriesDataType.String, SeriesDataType.Int64, SeriesDataType.Decimal, SeriesDataType.DateTime], types);

        var data = CsvDataImporter.Import(path, Options, names, types);
        Assert.Equal(3, data.RowCount);
        // A blank number becomes 0, so every series keeps one entry per row.
        Assert.Equal(new object?[] { 1L, 2L, 0L }, data.GetAllSeries()[1].ValuesAsObjects);
        Assert.Equal(2.25m, data.GetAllSeries()[2].ValuesAsObjects[1]);
        Assert.Equal(new DateTime(2024, 2, 29), data.GetAllSeries()[3].ValuesAsObjects[1]);

        var exported = Path.Combine(Path.GetDirectoryName(path)!, "export.csv");
        CsvDataExporter.Export(data, exported, Options);
        // Export must write what the importer detects as the same names and types, and the values
        // are then compared series by series.
        var (names2, types2) = CsvDataImporter.DetectTypes(exported, Options);
        Assert.Equal(names, names2);
        Assert.Equal(types, types2);
        var back = CsvDataImporter.Import(exported, Options, names2, types2);
        for (int i = 0; i < 4; i++)
            Assert.Equal(data.GetAllSeries()[i].ValuesAsObjects, back.GetAllSeries()[i].ValuesAsObjects);
    }

    [Fact]
    public void Csv_NamesBlankAndDuplicateHeaders_AndNumbersColumnsWithoutHeader()
    {
        var path = WriteCsv("A;A;A_2;\n1;x;2024-01-01;\n");
        // A repeated header gets "_2". So the second "A" becomes "A_2", the literal "A_2" that
        // follows is then taken and becomes "A_2_2", and the blank header is named "COL".
        Assert.Equal(["A", "A_2", "A_2_2", "COL"], CsvDataImporter.ReadPreview(path, Options).Headers);

        // Without a header row, columns are named "Spalte" plus a number from 1.
        var (names, types) = CsvDataImporter.DetectTypes(path, new CsvImportOptions { HasHeaderRow = false, Culture = CultureInfo.InvariantCulture });
        Assert.Equal(["Spalte 1", "Spalte 2", "Spalte 3", "Spalte 4"], names);
        // The header row is fed as data here, so every column holds text.
        Assert.All(types.Take(3), t => Assert.Equal(SeriesDataType.String, t));

        // A date column that turns to text further down is text.
        Assert.Equal([SeriesDataType.String], CsvDataImporter.DetectTypes(WriteCsv("Datum\n2024-01-01\n2024-01-02\nspäter\n"), Options).Types);
    }
}
