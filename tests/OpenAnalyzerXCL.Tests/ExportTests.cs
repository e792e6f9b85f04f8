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
/// execute's result export (Do_ExportResults): the target each setup resolves to, the writers it
/// calls and the catalogue written after them.
/// </summary>
public class ExportTests
{
    private static (Project Project, AppNodeHandler Node, TableReferenceResult Table) Sales(TempDir dir)
    {
        Project project = CliFixture.ProjectWithDatabase(dir);
        AppNodeHandler node = CliFixture.AddNode<ImportApp>(project, project.RootNode, "imp");
        TableReferenceResult table = CliFixture.AddTableResult(project, node, "Sales", ["Region", "Amount"],
            ["North", 1.5m], ["South;East", 20m]);
        table.Layout.ColumnLayouts.Add(new ColumnLayoutDataObject("Amount") { ColumnDisplayName = "Amount EUR" });
        return (project, node, table);
    }

    private static string WriteTable(Project project, AppNodeHandler node, TableReferenceResult table, ProjectResultExportSetupTable setup)
    {
        string target = setup.GetResolvedTargetFilePath(project, table);
        return ExportResultWriter_Table.WriteExportFile(table, node, project, new BaseResultResultExportWrapper(setup, project), setup, target, null);
    }

    [Fact]
    public void Export_Table_AsCsvJsonAndBackup_NextToTheProject()
    {
        using var dir = new TempDir();
        var (project, node, table) = Sales(dir);
        var reference = new PropertyReference("imp", "Sales");

        string csv = WriteTable(project, node, table, new ProjectResultExportSetupTable { ResultReference = reference, Type = ProjectResultExportSetupTableType.CSV });
        Assert.Equal(Path.Combine(dir.Path, "Sales.csv"), csv);
        Assert.Equal(["Region;Amount EUR", "North;1.5", "\"South;East\";20"], File.ReadAllLines(csv));

        var jsonSetup = new ProjectResultExportSetupTable { ResultReference = reference, Type = ProjectResultExportSetupTableType.JSON };
        using (JsonDocument json = JsonDocument.Parse(File.ReadAllText(WriteTable(project, node, table, jsonSetup))))
        {
            JsonElement rows = json.RootElement.GetProperty("rows");
            Assert.Equal(2, rows.GetArrayLength());
            Assert.Equal("South;East", rows[1].GetProperty("Region").GetString());
            Assert.Equal(20m, rows[1].GetProperty("Amount").GetDecimal());
            Assert.Equal("Amount EUR", json.RootElement.GetProperty("columns")[1].GetProperty("displayName").GetString());
        }
        Assert.Equal((2, 2), (jsonSetup.DimensionCols, jsonSetup.DimensionRows));

        // the .oabk is the database's own backup: it restores to the same table
        string oabk = WriteTable(project, node, table, new ProjectResultExportSetupTable { ResultReference = reference, Type = ProjectResultExportSetupTableType.OATable });
        Assert.Equal(Path.Combine(dir.Path, "Sales.oabk"), oabk);
        File.Copy(oabk, Path.Combine(project.Database.GetBackupLocation(), "copy.oabk"));
        Assert.Equal(2, project.Database.RestoreTable("copy.oabk").GetRowCount());
    }

    [Fact]
    public void Export_Compressed_WritesAZipHoldingTheBareName()
    {
        using var dir = new TempDir();
        var (project, node, table) = Sales(dir);

        string zip = WriteTable(project, node, table, new ProjectResultExportSetupTable { ResultReference = new PropertyReference("imp", "Sales"), Type = ProjectResultExportSetupTableType.CSV, CompressAfterExport = true });
        Assert.Equal(Path.Combine(dir.Path, "Sales.csv.zip"), zip);
        using (ZipArchive archive = ZipFile.OpenRead(zip))
        {
            Assert.Equal("Sales.csv", Assert.Single(archive.Entries).FullName);
        }

        var text = CliFixture.AddResult(node, new TextResult("Note", new TextDataObject("a\nb"), null, project));
        var textSetup = new ProjectResultExportSetupText { ResultReference = new PropertyReference("imp", "Note"), CompressAfterExport = true };
        string textZip = ExportResultWriter_Text.WriteTextFile(text, textSetup, textSetup.GetResolvedTargetFilePath(project, text), "a\nb");
        using (ZipArchive archive = ZipFile.OpenRead(textZip))
        {
            using var reader = new StreamReader(Assert.Single(archive.Entries, e => e.FullName == "Note.txt").Open());
            Assert.Equal("a\nb", reader.ReadToEnd());
        }
        Assert.Equal((3, 2), (textSetup.Length, textSetup.RowCount));
    }

    [Fact]
    public void Catalogue_ListsEachSetupWithWhatTheExportWrote()
    {
        using var dir = new TempDir();
        var (project, node, table) = Sales(dir);
        var tableSetup = new ProjectResultExportSetupTable { ResultReference = new PropertyReference("imp", "Sales"), Type = ProjectResultExportSetupTableType.CSV };
        tableSetup.FileWrittenPath = WriteTable(project, node, table, tableSetup);
        var missing = new ProjectResultExportSetupText { ResultReference = new PropertyReference("imp", "NotRun"), ExportError = true };

        string report = new ProjectResultExportSetupJSONReporter([tableSetup, missing], project).GetJSONReport();

        using JsonDocument json = JsonDocument.Parse(report);
        Assert.Equal("proj", json.RootElement.GetProperty("project").GetString());
        JsonElement entries = json.RootElement.GetProperty("exportResults");
        Assert.Equal(2, json.RootElement.GetProperty("count").GetInt32());
        Assert.Equal("Table", entries[0].GetProperty("sourceType").GetString());
        Assert.Equal(".csv", entries[0].GetProperty("extension").GetString());
        Assert.Equal(tableSetup.FileWrittenPath, entries[0].GetProperty("fileWrittenPath").GetString());
        Assert.Equal(new FileInfo(tableSetup.FileWrittenPath).Length, entries[0].GetProperty("fileWrittenSize").GetInt64());
        Assert.Equal(["Region", "Amount EUR"], entries[0].GetProperty("headers").EnumerateArray().Select(h => h.GetString()));
        Assert.False(entries[1].GetProperty("resultAvailable").GetBoolean());
        Assert.True(entries[1].GetProperty("exportError").GetBoolean());
        Assert.Equal(JsonValueKind.Null, entries[1].GetProperty("fileWrittenPath").ValueKind);
    }
}
