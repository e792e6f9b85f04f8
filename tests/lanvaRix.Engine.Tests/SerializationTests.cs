/*
 * Exercises the persistence paths for chart templates and data. ChartTemplateSerializer handles
 * template JSON, ChartDataSerializer handles native series JSON, OaxJsonImporter handles the table
 * format, and ChartContainerFile handles the zip that bundles manifest, template and data.
 * SampleData builds a five-column container with gap rows, and AssertSameData compares the result
 * of each round trip with its source. Broken or unexpected input is expected to surface as
 * InvalidDataException.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using lanvaRix.Data;
using lanvaRix.Template;
using lanvaRix.Template.Settings;

namespace lanvaRix.Engine.Tests;

public class SerializationTests
{
    /// <summary>
    /// Builds rows entries per series, and rows where i % 3 == 1 are null in all five series. With
    /// the default 3 rows, row 1 is empty and row 2 holds count 2, price 2.25 and flag true.
    /// </summary>
    private static ChartDataContainer SampleData(int rows = 3)
    {
        var text = new DataSeries<string>("Monat");
        var count = new DataSeries<int>("Menge");
        var price = new DataSeries<decimal>("Preis");
        var day = new DataSeries<DateTime>("Tag");
        var flag = new DataSeries<bool>("Aktiv");
        for (int i = 0; i < rows; i++)
        {
            // Every third row has gaps.
            if (i % 3 == 1) { text.AddNull(); count.AddNull(); price.AddNull(); day.AddNull(); flag.AddNull(); continue; }
            text.Add($"Zeile {i:D5} mit etwas Text");
            count.Add(i);
            price.Add(i + 0.25m);
            day.Add(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddHours(i));
            flag.Add(i % 2 == 0);
        }
        var c = new ChartDataContainer();
        foreach (var s in new IDataSeries[] { text, count, price, day, flag }) c.AddSeries(s);
        return c;
    }

    /// <summary>
    /// Series are matched by index, so a reader that reorders series fails even if every series
    /// survives.
    /// </summary>
    private static void AssertSameData(ChartDataContainer expected, ChartDataContainer actual)
    {
        Assert.Equal(expected.SeriesCount, actual.SeriesCount);
        for (int i = 0; i < expected.SeriesCount; i++)
        {
            var e = expected.GetAllSeries()[i];
            var a = actual.GetAllSeries()[i];
            Assert.Equal(e.Name, a.Name);
            Assert.Equal(e.DataType, a.DataType);
            // The value lists are compared element by element, so nulls must stay at their
            // positions and boxed types must match.
            Assert.Equal(e.ValuesAsObjects, a.ValuesAsObjects);
        }
    }

    [Fact]
    public void TemplateFile_RoundTripsThroughSerializer_AndClone()
    {
        var t = TestData.LineTemplate();
        t.Title = "Umsatz";
        t.AdditionalYAxes.Add(new AdditionalAxisSettings { Id = "r", LogScale = true });

        var json = ChartTemplateSerializer.Serialize(t);
        // The output must carry the "dorvitecChartTemplate" key, which marks a tagged template
        // file as opposed to bare template JSON.
        Assert.Contains("\"dorvitecChartTemplate\"", json);
        // The stream path is the one IChartRenderer.Render(Stream, ...) reads files with (S2).
        var back = Assert.IsType<AxisChartTemplate>(ChartTemplateSerializer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(json))));
        Assert.Equal("Umsatz", back.Title);
        Assert.True(back.AdditionalYAxes[0].LogScale);
        Assert.Equal(SeriesChartType.Line, back.DefaultSeriesType);

        // Untagged JSON is read as a bare template.
        var bare = ChartTemplateSerializer.Deserialize(JsonSerializer.Serialize<ChartTemplate>(t));
        Assert.Equal("Umsatz", bare.Title);

        // The clone must be independent: renaming its series leaves the original's empty
        // DisplayName alone, while settings such as the extra axis id carry over.
        var clone = (AxisChartTemplate)ChartTemplateSerializer.Clone(t);
        clone.Series[0].DisplayName = "geändert";
        Assert.Equal(string.Empty, t.Series[0].DisplayName);
        Assert.Equal("r", clone.AdditionalYAxes[0].Id);
    }

    [Fact]
    public void NativeDataJson_KeepsNullEntries()
    {
        var data = SampleData();
        var back = ChartDataSerializer.Deserialize(ChartDataSerializer.Serialize(data));
        AssertSameData(data, back);
        // Series 1 is the int column and row 1 is a gap row, so its value must come back as null
        // rather than 0.
        Assert.Null(back.GetAllSeries()[1].ValuesAsObjects[1]);
    }

    [Fact]
    public void NativeDataJson_SkipsUnknownTypes_AndWrapsBadJson()
    {
        // The first series names a type the reader does not know and is dropped. The second, which
        // holds a null, remains as the only series.
        var back = ChartDataSerializer.Deserialize("""{"series":[{"name":"a","dataType":"Gibt's nicht","values":[1]},{"name":"b","dataType":"Int32","values":[1,null]}]}""");
        Assert.Equal("b", Assert.Single(back.GetAllSeries()).Name);
        // A value that does not fit its declared type, text that is not JSON, and a top-level
        // array must all surface as InvalidDataException.
        Assert.Throws<InvalidDataException>(() => ChartDataSerializer.Deserialize("""{"series":[{"name":"b","dataType":"Int32","values":["x"]}]}"""));
        Assert.Throws<InvalidDataException>(() => ChartDataSerializer.Deserialize("kein JSON"));
        Assert.Throws<InvalidDataException>(() => ChartDataSerializer.Deserialize("[1]"));
    }

    [Fact]
    public void OaxJsonTable_ExportsAndImports_OverSeveralChunks()
    {
        var dir = TestData.TempDir();
        var path = Path.Combine(dir, "daten.oax.json");
        // 3000 rows push the file past 65536 bytes, which the next assert confirms, so the import
        // has to read the data over several chunks.
        var data = SampleData(3000);
        using (var fs = File.Create(path))
            OaxJsonImporter.Export(data, fs);
        Assert.True(new FileInfo(path).Length > 65536);

        var back = OaxJsonImporter.Import(path);
        AssertSameData(data, back);
        Assert.Equal(3000, back.RowCount);

        // Data JSON that carries a structureType is read as an OAX table.
        AssertSameData(data, ChartDataSerializer.Deserialize(File.ReadAllText(path)));
    }

    [Fact]
    public void OaxJsonTable_RejectsOtherStructureTypesAndMissingColumns()
    {
        // The first document has an unexpected structureType. The second has the expected one but
        // no columns. Both must be rejected.
        Assert.Throws<InvalidDataException>(() => OaxJsonImporter.Import(new MemoryStream(Encoding.UTF8.GetBytes(
            """{"structureType":"other","columns":[{"name":"a","type":"Int32"}],"rows":[[1]]}"""))));
        Assert.Throws<InvalidDataException>(() => OaxJsonImporter.Import(new MemoryStream(Encoding.UTF8.GetBytes(
            """{"structureType":"openAnalyzerX JSON Table v1","columns":[]}"""))));
    }

    [Fact]
    public void ContainerFile_SavesAndLoads_TemplateDataAndManifest()
    {
        var path = Path.Combine(TestData.TempDir(), "chart.hfpctp");
        var t = TestData.LineTemplate();
        t.ArgumentDataSeriesName = "Monat";
        var data = SampleData();
        // Create bundles template, data and renderer name into one container; Save writes it as a
        // zip at path.
        ChartContainerFile.Create(t, data, "DevExpress").Save(path);

        var back = ChartContainerFile.Load(path);
        Assert.Equal("DevExpress", back.RendererName);
        // The creation timestamp must be read back as UTC.
        Assert.Equal(DateTimeKind.Utc, back.CreatedAt.Kind);
        Assert.Equal("Monat", Assert.IsType<AxisChartTemplate>(back.Template).ArgumentDataSeriesName);
        AssertSameData(data, back.Data);
    }

    [Fact]
    public void ContainerFile_ReadsLegacyTemplateEntry_AndRefusesMissingData()
    {
        // Hand-builds a zip with the older entry name template.json holding bare template JSON,
        // and a manifest with no creation time.
        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        {
            // Each writer is disposed before the next entry is created, because a ZipArchive in
            // Create mode allows only one open entry stream at a time.
            void Put(string name, string text) { using var w = new StreamWriter(zip.CreateEntry(name).Open()); w.Write(text); }
            Put("manifest.json", """{"rendererName":"DevExpress"}""");
            Put("template.json", JsonSerializer.Serialize<ChartTemplate>(TestData.LineTemplate()));
            Put("data.json", """{"series":[]}""");
        }
        // Rewinds so Load reads from the start; leaveOpen kept the stream usable after the archive
        // was disposed.
        ms.Position = 0;
        var back = ChartContainerFile.Load(ms);
        // With no creation time in the manifest, CreatedAt falls back to DateTime.MinValue.
        Assert.Equal(DateTime.MinValue, back.CreatedAt);
        Assert.IsType<AxisChartTemplate>(back.Template);

        var noData = new MemoryStream();
        using (var zip = new ZipArchive(noData, ZipArchiveMode.Create, leaveOpen: true))
        {
            using (var w = new StreamWriter(zip.CreateEntry("manifest.json").Open())) w.Write("""{"rendererName":"x"}""");
            using (var w = new StreamWriter(zip.CreateEntry("template.hfpctp").Open())) w.Write(ChartTemplateSerializer.Serialize(TestData.LineTemplate()));
        }
        noData.Position = 0;
        // This archive has a manifest and a template.hfpctp entry but no data.json, and the error
        // must name the missing entry.
        var ex = Assert.Throws<InvalidDataException>(() => ChartContainerFile.Load(noData));
        Assert.Contains("data.json", ex.Message);
    }
}
