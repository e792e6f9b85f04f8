using System.Text.Json;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Helper;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using OAAppFrame.Common;

namespace OpenAnalyzerXCL.Tests;

/// <summary>
/// execute (ProjectExecutor, then the export of each setup and the catalogue) and results
/// (the project's results and export setups as the file stores them).
/// </summary>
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
        project.AddOrReplaceResultLayout(new PropertyReference("imp", "Summary"), new ResultLayoutDataObject { DisplayName = "Short summary" });
        project.ProjectResultExportDict.Add("imp;Sales", new ProjectResultExportSetupTable { ResultReference = new PropertyReference("imp", "Sales"), Type = ProjectResultExportSetupTableType.CSV });
        project.ProjectResultExportDict.Add("imp;Summary", new ProjectResultExportSetupText { ResultReference = new PropertyReference("imp", "Summary"), CompressAfterExport = true });
        return project;
    }

    [Fact]
    public void Execute_RunsTheTree_RefusesTheUnlicensedApp_AndExportsTheSetups()
    {
        using var dir = new TempDir();
        Project project = Tree(dir);

        var exec = new ProjectExecutor(project);
        exec.Execute();

        // no template licence: the app is refused, the run fails (exit code 1), the frozen results stay
        AppNodeHandler calc = project.GetAppNode("calc");
        Assert.True(exec.TaskFailed);
        Assert.Equal(BaseApp.Status.Failed, calc.App.ExecutionStatus);
        Assert.Equal(string.Format(Application.LanguageHandler.AllText.Messages.Warnings.T1_ExecuteNotLicensed, "calc"),
            Assert.Single(calc.App.Results).DataObject.Value);

        // Do_ExportResults: each setup to the target it resolves to, then the catalogue
        List<ProjectResultExportSetupBase> setups = project.GetAvailableProjectExportResultSetups(false);
        foreach (ProjectResultExportSetupBase setup in setups)
        {
            BaseResult result = setup.ResultReference.GetCorrespondingResult(project);
            string target = setup.GetResolvedTargetFilePath(project, result);
            setup.FileWrittenPath = setup switch
            {
                ProjectResultExportSetupTable table => ExportResultWriter_Table.WriteExportFile((TableReferenceResult)result, project.GetAppNode("imp"), project, new BaseResultResultExportWrapper(table, project), table, target, null),
                ProjectResultExportSetupText text => ExportResultWriter_Text.WriteTextFile((TextResult)result, text, target, (string)result.DataObject.Value),
                _ => null,
            };
        }
        Assert.Equal([Path.Combine(dir.Path, "Sales.csv"), Path.Combine(dir.Path, "Short summary.txt.zip")], setups.Select(s => s.FileWrittenPath));
        Assert.All(setups, s => Assert.True(File.Exists(s.FileWrittenPath)));

        using JsonDocument json = JsonDocument.Parse(new ProjectResultExportSetupJSONReporter(setups, project).GetJSONReport());
        Assert.Equal(setups.Select(s => s.FileWrittenPath), json.RootElement.GetProperty("exportResults").EnumerateArray().Select(e => e.GetProperty("fileWrittenPath").GetString()));
        Assert.Equal(1, json.RootElement.GetProperty("exportResults")[0].GetProperty("dimensionRows").GetInt32());
    }

    [Fact]
    public void Results_ListsResultsAndExportSetups_OfTheStoredProject()
    {
        using var dir = new TempDir();
        Project stored = Tree(dir);
        // the project as its file holds it (XML), rebuilt as the loader does
        var project = (Project)XMLFunctions.StringToObject(XMLFunctions.ObjectToString(stored, Application.EXTRA_TYPES), typeof(Project), Application.EXTRA_TYPES);
        project.RootNode.RebuildNodesAfterLoad(project, true, false);

        PropertyReference result = Assert.Single(project.GetConfiguredProjectResults());
        Assert.Equal("Short summary", project.GetProjectResultDisplayName(result));
        List<ProjectResultExportSetupBase> setups = project.GetAvailableProjectExportResultSetups(false);
        Assert.Equal([".csv", ".txt.zip"], setups.Select(s => s.GetExtension()));
        Assert.Equal(["Sales", "Summary"], setups.Select(s => s.ResultReference.ItemID));
        Assert.IsType<ProjectResultExportSetupTable>(setups[0]);
    }
}
