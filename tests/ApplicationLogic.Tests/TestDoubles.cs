using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Results;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;

namespace ApplicationLogic.Tests;

internal static class Projects
{
    /// <summary>A project without application or database, as the deserializer makes it.</summary>
    public static Project Bare() => (Project)Activator.CreateInstance(typeof(Project), nonPublic: true)!;

    /// <summary>A bare project with a database of its own under dir.</summary>
    public static Project WithDatabase(TempDir dir)
    {
        var project = Bare();
        var db = new DatabaseWrapper.DatabaseWrapper();
        db.CreateDatabase("test", dir.Path);
        // The project's own OpenDatabase needs the application's user settings.
        typeof(Project).GetProperty(nameof(Project.Database))!.SetValue(project, db);
        return project;
    }

    /// <summary>Creates a table filled from object records (header first).</summary>
    public static void AddTable(Project project, string name, string[] header, params object[][] rows)
    {
        var inserter = project.Database.CreateTable(name).GetDynamicInserter(false);
        inserter.SetHeader(header);
        foreach (var row in rows)
        {
            inserter.InsertRecord(row);
        }
        inserter.Finish();
    }
}

/// <summary>An app node that holds no app (a broken tree the run must report).</summary>
internal sealed class EmptyAppNode : AppNodeHandler
{
    public EmptyAppNode(Project project)
    {
        Project = project;
        LocalID = "empty";
    }
}

/// <summary>An app with a global id and no scripts.</summary>
internal sealed class PlainApp : BaseApp
{
    public PlainApp(string name, string globalId)
    {
        Name = name;
        GlobalID = globalId;
    }

    public override void Execute(AppNodeHandler nodeHandler, BaseCancelableTask task) { }

    public override FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, AppNodeHandler nodeHandler, BaseCancelableTask task, string tablePrefix) => null!;

    public override void Test(AppNodeHandler nodeHandler, BaseCancelableTask task) { }
}

internal sealed class TempDir : IDisposable
{
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "al_tests_" + Guid.NewGuid().ToString("N"));

    public TempDir() => Directory.CreateDirectory(Path);

    public void Dispose()
    {
        try { Directory.Delete(Path, true); } catch { }
    }
}
