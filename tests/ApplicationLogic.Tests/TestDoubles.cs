using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Results;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;

namespace ApplicationLogic.Tests;

/// <summary>A project without application or database, as the deserializer makes it.</summary>
internal sealed class BareProject : Project
{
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
