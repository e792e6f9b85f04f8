/*
 * Runs the program's execute, results and export-catalog methods against one small tree: a frozen
 * import node with a table and a text result, and a calculation below it. The text is published as
 * a project result under a display name, and both results are set up for export. Results and
 * export-catalog get the project after an XML round trip, as it would be read from a project file.
 * All outputs land beside the project file in the temporary folder.
 */
using System.Text.Json;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Helper;
using ApplicationLogic.Tree;
using OAAppFrame.Common;

namespace OpenAnalyzerXCL.Tests;

/// <summary>
/// The modes execute (run, export, results.txt), results and export-catalog, through the program's
/// own methods on the project as the file stores it.
/// </summary>
[Collection(nameof(Cli))]
public class ModeTests
{
    /// <summary>root / frozen import "imp" (table Sales, text Summary) / calculation "calc"; both results exported.</summary>
    private static Project Tree(TempDir dir)
    {
        Project project = CliFixture.ProjectWithDatabase(dir);
        AppNodeHandler imp = CliFixture.AddNode<ImportApp>(project, project.RootNode, "imp");
        CliFixture.AddTableResult(project, imp, "Sales", ["Region", "Amount"], ["North", 1.5m]);
        CliFixture.AddResult(imp, new TextResult("Summary", new TextDataObject("1 row"), null, project));
        imp.App.IsFrozen = true;
        CliFixture.AddNode<CalculationApp>(project, imp, "calc");

        project.AddProjectResult(new PropertyReference("imp", "Summary"));
        // The display name "Short summary" is what results.txt lists and what names the exported
        // text file.
        project.AddOrReplaceResultLayout(new PropertyReference("imp", "Summary"), new ResultLayoutDataObject { DisplayName = "Short summary" });
        project.ProjectResultExportDict.Add("imp;Sales", new ProjectResultExportSetupTable { ResultReference = new PropertyReference("imp", "Sales"), Type = ProjectResultExportSetupTableType.CSV });
        // Keys join node and result with a semicolon; the compressed text setup ends up as "Short
        // summary.txt.zip".
        project.ProjectResultExportDict.Add("imp;Summary", new ProjectResultExportSetupText { ResultReference = new PropertyReference("imp", "Summary"), CompressAfterExport = true });
        return project;
    }

    private static Project Stored(TempDir dir)
    {
        Project tree = Tree(dir);
        // Serializes and reads back with the application's extra types, as a stored project file
        // would be read.
        var project = (Project)XMLFunctions.StringToObject(XMLFunctions.ObjectToString(tree, Application.EXTRA_TYPES), typeof(Project), Application.EXTRA_TYPES);
        // The save path is copied from the built tree so outputs go to the same folder.
        project.ProjectSaveFilePath = tree.ProjectSaveFilePath;
        project.RootNode.RebuildNodesAfterLoad(project, true, false);
        return project;
    }

    [Fact]
    public void Execute_RunsTheTree_RefusesTheUnlicensedApp_ExportsTheSetups_AndListsThemInResultsTxt()
    {
        using var dir = new TempDir();
        Project project = Tree(dir);

        Cli.Service(true);
        // no template licence: the app is refused, the run fails (exit code 1), the frozen results stay
        Assert.False((bool)Cli.Call("ExecuteProject", project, new SortedDictionary<int, ParameterArgsWrapper>())!);
        AppNodeHandler calc = project.GetAppNode("calc");
        Assert.Equal(BaseApp.Status.Failed, calc.App.ExecutionStatus);
        Assert.Equal(string.Format(Application.LanguageHandler.AllText.Messages.Warnings.T1_ExecuteNotLicensed, "calc"),
            Assert.Single(calc.App.Results).DataObject.Value);

        string sales = Path.Combine(dir.Path, "Sales.csv"), summary = Path.Combine(dir.Path, "Short summary.txt.zip");
        string catalogue = Path.Combine(dir.Path, "proj_ExportResultsReport.json"), file = typeof(FileReferenceResult).FullName!;
        // The CSV uses semicolons and writes the decimal 1.5 with a point.
        Assert.Equal(["Region;Amount", "North;1.5"], File.ReadAllLines(sales));
        Assert.True(File.Exists(summary));
        // Each line is name;result type;value: the project result shows its text, and each
        // exported file and the catalogue appear as file results with their paths.
        Assert.Equal([$"Short summary;{typeof(TextResult).FullName};1 row", $"Sales;{file};{sales}", $"Summary;{file};{summary}", $"_ExportResultsReport;{file};{catalogue}"],
            File.ReadAllLines(Path.Combine(dir.Path, "results.txt")));
        using JsonDocument json = JsonDocument.Parse(File.ReadAllText(catalogue));
        // The catalogue lists the written paths in setup order and gives the Sales entry a
        // dimensionRows of 1, its single data row.
        Assert.Equal([sales, summary], json.RootElement.GetProperty("exportResults").EnumerateArray().Select(e => e.GetProperty("fileWrittenPath").GetString()));
        Assert.Equal(1, json.RootElement.GetProperty("exportResults")[0].GetProperty("dimensionRows").GetInt32());
    }

    [Fact]
    public void Results_ListsResultsExportSetupsAndCatalogue_InResultsPreview()
    {
        using var dir = new TempDir();
        Cli.Service(true);
        Cli.Call("GetProjectResults", Stored(dir));

        // A project result has no result type or extension; export rows take them from their
        // setup, and the catalogue is a .json file.
        Assert.Equal(["Name;SourceType;ResultType;Extension", "Short summary;ProjectResult;;", "Sales;ExportResult;Table;.csv", "Summary;ExportResult;Text;.txt.zip", "_ExportResultsReport;ExportCatalog;File;.json"],
            File.ReadAllLines(Path.Combine(dir.Path, "results_preview.csv")));
    }

    [Fact]
    public void ExportCatalog_WritesTheSetupsOfTheStoredProject_NothingExported()
    {
        using var dir = new TempDir();
        Cli.Call("GetExportResultCatalog", Stored(dir));

        using JsonDocument json = JsonDocument.Parse(File.ReadAllText(Path.Combine(dir.Path, "proj_ExportResultsReport.json")));
        // The count covers both export setups, and with nothing exported every written path is
        // null.
        Assert.Equal(2, json.RootElement.GetProperty("count").GetInt32());
        JsonElement entries = json.RootElement.GetProperty("exportResults");
        Assert.Equal(["Table", "Text"], entries.EnumerateArray().Select(e => e.GetProperty("sourceType").GetString()));
        Assert.All(entries.EnumerateArray(), e => Assert.Equal(JsonValueKind.Null, e.GetProperty("fileWrittenPath").ValueKind));
    }
}
