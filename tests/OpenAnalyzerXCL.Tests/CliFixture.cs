/*
 * Builds in-memory projects the way the command line holds them after loading, and reaches the
 * program's private members by reflection. A test calls ProjectWithDatabase first, then AddNode
 * for each app under a parent, then AddResult or AddTableResult. Cli.Call and Cli.Service act on
 * the program's static state, so the test classes using them share one xUnit collection and do not
 * run in parallel.
 */
using System.Reflection;
using System.Runtime.ExceptionServices;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tree;

namespace OpenAnalyzerXCL.Tests;

/// <summary>A project as the command line finds it after loading: a database, app nodes with results.</summary>
internal static class CliFixture
{
    public static Project ProjectWithDatabase(TempDir dir, string name = "proj")
    {
        Application.EnsureDefaultLanguageHandler();
        var project = (Project)Activator.CreateInstance(typeof(Project), nonPublic: true)!;
        project.ProjectSaveFilePath = Path.Combine(dir.Path, name + Application.ProjectFileExtension);
        var db = new ApplicationLogic.DatabaseWrapper.DatabaseWrapper();
        db.CreateDatabase("test", Path.Combine(dir.Path, "db"));
        typeof(Project).GetProperty(nameof(Project.Database))!.SetValue(project, db);
        return project;
    }

    public static AppNodeHandler AddNode<T>(Project project, BaseNodeHandler parent, string localId) where T : BaseApp
    {
        var app = (T)Activator.CreateInstance(typeof(T), nonPublic: true)!;
        app.Name = localId;
        // The global ID is the local ID plus "_gid", so "calc" becomes "calc_gid".
        app.GlobalID = localId + "_gid";
        app.Project = project;
        var node = (AppNodeHandler)Activator.CreateInstance(typeof(AppNodeHandler), nonPublic: true)!;
        node.Project = project;
        node.LocalID = localId;
        node.App = app;
        parent.AddChild(node);
        node.RegisterNode();
        return node;
    }

    public static T AddResult<T>(AppNodeHandler node, T result) where T : BaseResult
    {
        // The reference pairs the node's local ID with the result name, e.g. ("imp", "Sales"), the
        // same pair that project results and export setups name.
        result.SetPropertyReference(new PropertyReference(node.LocalID, result.Name));
        node.App.Results.Add(result);
        return result;
    }

    public static TableReferenceResult AddTableResult(Project project, AppNodeHandler node, string name, string[] header, params object[][] rows)
    {
        // The header goes in before any row and Finish ends the insert; the same name then serves
        // as result name and table reference.
        var inserter = project.Database.CreateTable(name).GetDynamicInserter(false);
        inserter.SetHeader(header);
        foreach (var row in rows)
        {
            inserter.InsertRecord(row);
        }
        inserter.Finish();
        return AddResult(node, new TableReferenceResult(name, new TableReferenceDataObject(name), null, null, null, project));
    }
}

/// <summary>The program's private mode methods and its -service flag, reached by reflection.</summary>
internal static class Cli
{
    private static readonly Type Program = Type.GetType("HeadlessFramework.OpenAnalyzerXCL, OpenAnalyzerXCL", true)!;

    public static object? Call(string method, params object[] args)
    {
        // Invoke wraps whatever the method throws; the inner exception is rethrown with its own
        // stack trace so tests can assert its type, and the bare throw is never reached.
        try { return Program.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Throw(e.InnerException!); throw; }
    }

    /// <summary>
    /// Sets the static -service flag, which stays set for later calls until changed again.
    /// </summary>
    public static void Service(bool on) => Program.GetField("flagService", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, on);
}

public sealed class TempDir : IDisposable
{
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "oaxcl_tests_" + Guid.NewGuid().ToString("N"));

    public TempDir() => Directory.CreateDirectory(Path);

    public void Dispose()
    {
        // Deletion errors are swallowed so a locked file cannot fail the test.
        try { Directory.Delete(Path, true); } catch { }
    }
}
