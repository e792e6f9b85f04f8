/*
 * Tests the command-line program's result export, run through Cli.Call("Do_ExportResults") on a
 * project that CliFixture builds in a temp folder. Sales builds the shared input: an ImportApp
 * node "imp" holding a two-row table "Sales". Export registers the setups, runs the export and
 * parses the JSON report written next to the project. Each test then checks the exported files in
 * the folder and the report entries, picked by the position in which their setup was added.
 */
using System.IO.Compression;
using System.Text.Json;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Helper;
using ApplicationLogic.Tree;

namespace OpenAnalyzerXCL.Tests;

/// <summary>
/// execute's result export (the program's Do_ExportResults): each setup written to the target it
/// resolves to, then the catalogue.
/// </summary>
[Collection(nameof(Cli))]
public class ExportTests
{
    /// <summary>
    /// The second Region value "South;East" holds the CSV separator, so the CSV must quote it. The
    /// layout renames Amount to "Amount EUR" for the exported headers.
    /// </summary>
    private static (Project Project, AppNodeHandler Node, TableReferenceResult Table) Sales(TempDir dir)
    {
        Project project = CliFixture.ProjectWithDatabase(dir);
        AppNodeHandler node = CliFixture.AddNode<ImportApp>(project, project.RootNode, "imp");
        TableReferenceResult table = CliFixture.AddTableResult(project, node, "Sales", ["Region", "Amount"],
            ["North", 1.5m], ["South;East", 20m]);
        table.Layout.ColumnLayouts.Add(new ColumnLayoutDataObject("Amount") { ColumnDisplayName = "Amount EUR" });
        return (project, node, table);
    }

    private static JsonElement Export(Project project, params ProjectResultExportSetupBase[] setups)
    {
        foreach (var setup in setups)
        {
            // Count grows with each Add, so the keys run "setup0", "setup1", … and never collide.
            project.ProjectResultExportDict.Add("setup" + project.ProjectResultExportDict.Count, setup);
        }
        Cli.Call("Do_ExportResults", project);
        using JsonDocument json = JsonDocument.Parse(File.ReadAllText(Path.ChangeExtension(project.ProjectSaveFilePath, null) + "_ExportResultsReport.json"));
        // Cloned so the element outlives the JsonDocument disposed at the end of this method.
        return json.RootElement.Clone();
    }

    [Fact]
    public void Export_Table_AsCsvJsonAndBackup_NextToTheProject()
    {
        using var dir = new TempDir();
        var (project, _, _) = Sales(dir);
        var reference = new PropertyReference("imp", "Sales");
        // Kept in a variable because the export writes DimensionCols and DimensionRows back onto
        // this setup.
        var jsonSetup = new ProjectResultExportSetupTable { ResultReference = reference, Type = ProjectResultExportSetupTableType.JSON };

        JsonElement report = Export(project,
            new ProjectResultExportSetupTable { ResultReference = reference, Type = ProjectResultExportSetupTableType.CSV },
            jsonSetup,
            new ProjectResultExportSetupTable { ResultReference = reference, Type = ProjectResultExportSetupTableType.OATable });

        // The CSV uses ';' and the display name, quotes the value that holds ';', and writes 1.5m
        // as "1.5" and 20m as "20".
        Assert.Equal(["Region;Amount EUR", "North;1.5", "\"South;East\";20"], File.ReadAllLines(Path.Combine(dir.Path, "Sales.csv")));
        using (JsonDocument json = JsonDocument.Parse(File.ReadAllText(Path.Combine(dir.Path, "Sales.json"))))
        {
            JsonElement rows = json.RootElement.GetProperty("rows");
            Assert.Equal(2, rows.GetArrayLength());
            Assert.Equal("South;East", rows[1].GetProperty("Region").GetString());
            Assert.Equal(20m, rows[1].GetProperty("Amount").GetDecimal());
            // Rows are keyed by column name ("Amount"), while the columns list carries the display
            // name.
            Assert.Equal("Amount EUR", json.RootElement.GetProperty("columns")[1].GetProperty("displayName").GetString());
        }
        Assert.Equal((2, 2), (jsonSetup.DimensionCols, jsonSetup.DimensionRows));

        // the .oabk is the database's own backup: it restores to the same table
        File.Copy(Path.Combine(dir.Path, "Sales.oabk"), Path.Combine(project.Database.GetBackupLocation(), "copy.oabk"));
        // The copy goes into the database's backup location because RestoreTable gets only a file
        // name. The restored table has the same 2 rows.
        Assert.Equal(2, project.Database.RestoreTable("copy.oabk").GetRowCount());

        // Entry 0 belongs to the CSV setup, the first one added; count is 3, one entry per setup.
        JsonElement csvEntry = report.GetProperty("exportResults")[0];
        Assert.Equal(3, report.GetProperty("count").GetInt32());
        Assert.Equal(".csv", csvEntry.GetProperty("extension").GetString());
        Assert.Equal(new FileInfo(Path.Combine(dir.Path, "Sales.csv")).Length, csvEntry.GetProperty("fileWrittenSize").GetInt64());
        Assert.Equal(["Region", "Amount EUR"], csvEntry.GetProperty("headers").EnumerateArray().Select(h => h.GetString()));
    }

    [Fact]
    public void Export_Compressed_WritesAZipHoldingTheBareName_AndMarksAMissingResult()
    {
        using var dir = new TempDir();
        var (project, node, _) = Sales(dir);
        CliFixture.AddResult(node, new TextResult("Note", new TextDataObject("a\nb"), null, project));
        var textSetup = new ProjectResultExportSetupText { ResultReference = new PropertyReference("imp", "Note"), CompressAfterExport = true };
        File.WriteAllText(Path.Combine(dir.Path, "source.zip"), "zipped");
        CliFixture.AddResult(node, new FileReferenceResult("Archive", new FileReferenceDataObject(Path.Combine(dir.Path, "source.zip")), null, project));

        // Four setups: a compressed CSV, a compressed text, a text for "NotRun" (a result the node
        // doesn't hold) and an uncompressed file export.
        JsonElement report = Export(project,
            new ProjectResultExportSetupTable { ResultReference = new PropertyReference("imp", "Sales"), Type = ProjectResultExportSetupTableType.CSV, CompressAfterExport = true },
            textSetup,
            new ProjectResultExportSetupText { ResultReference = new PropertyReference("imp", "NotRun") },
            new ProjectResultExportSetupFile { ResultReference = new PropertyReference("imp", "Archive"), FilePath = "source.zip" });

        // Compression appends ".zip" to the full target name; the archive holds one entry under
        // the bare name.
        using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(dir.Path, "Sales.csv.zip")))
        {
            Assert.Equal("Sales.csv", Assert.Single(archive.Entries).FullName);
        }
        using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(dir.Path, "Note.txt.zip")))
        {
            using var reader = new StreamReader(Assert.Single(archive.Entries, e => e.FullName == "Note.txt").Open());
            Assert.Equal("a\nb", reader.ReadToEnd());
        }
        Assert.Equal((3, 2), (textSetup.Length, textSetup.RowCount));
        // without compression a .zip target keeps its extension
        Assert.Equal("zipped", File.ReadAllText(Path.Combine(dir.Path, "Archive.zip")));

        // Index 2 is the "NotRun" setup: the report marks no result, an export error and a null
        // path.
        JsonElement missing = report.GetProperty("exportResults")[2];
        Assert.False(missing.GetProperty("resultAvailable").GetBoolean());
        Assert.True(missing.GetProperty("exportError").GetBoolean());
        Assert.Equal(JsonValueKind.Null, missing.GetProperty("fileWrittenPath").ValueKind);
    }
}
