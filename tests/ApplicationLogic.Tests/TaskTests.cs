/*
 * Runs tasks on the calling thread and records the events they raise, checking the order and
 * counts of Failed, Finished, Progress and Canceled. The search task is given PlainApp instances
 * and null as its first argument. The executor tests use a bare project or one whose only node
 * holds no app. The last test checks that running a branch task clears a cancel request left on
 * the project database.
 */
using System.Collections.ObjectModel;
using ApplicationLogic.Apps;
using ApplicationLogic.Tasks;

namespace ApplicationLogic.Tests;

public class TaskTests
{
    public TaskTests() => Application.EnsureDefaultLanguageHandler();

    [Fact]
    public void NonCancelableTask_FailingAction_RaisesFailedThenFinished()
    {
        var events = new List<string>();
        // The action throws, so Failed carries that exception, and Finished is still raised after
        // it.
        var task = new NonCancelableTask(() => throw new InvalidOperationException("boom"));
        task.Failed += (s, e) => events.Add("failed:" + e.Exception.Message);
        task.Finished += (s, e) => events.Add("finished");

        task.Run();

        Assert.Equal(new[] { "failed:boom", "finished" }, events);
    }

    [Fact]
    public void NonCancelableFunctionTask_KeepsResult()
    {
        var task = new NonCancelableFunctionTask<string>(() => "done");
        bool finished = false;
        task.Finished += (s, e) => finished = true;

        task.Run();

        Assert.True(finished);
        Assert.Equal("done", task.GetResult());
    }

    [Fact]
    public void SearchAppStoreTask_ReportsProgressPerAppThenFinished()
    {
        var apps = new ObservableCollection<BaseApp> { new PlainApp("A", "g1"), new PlainApp("B", "g2"), new PlainApp("NoId", null!) };
        var task = new SearchAppStoreTask(null!, apps, Tuple.Create("method", 16), Tuple.Create("folder", 16), "x", false);
        // Each Progress event is recorded as a (Done, Total) pair, in the order raised.
        var progress = new List<(int Done, int Total)>();
        bool finished = false;
        task.Progress += (s, e) => progress.Add((e.Done, e.Total));
        task.Finished += (s, e) => finished = true;

        task.Run();

        // The app without a global id is dropped, so two steps are reported.
        Assert.Equal(new[] { (0, 2), (1, 2) }, progress);
        Assert.True(finished);
    }

    [Fact]
    public void SearchAppStoreTask_CanceledBeforeRun_StopsAfterFirstAppWithoutFinished()
    {
        var apps = new ObservableCollection<BaseApp> { new PlainApp("A", "g1"), new PlainApp("B", "g2") };
        var task = new SearchAppStoreTask(null!, apps, Tuple.Create("method", 16), Tuple.Create("folder", 16), "x", false);
        int canceled = 0, progress = 0;
        bool finished = false;
        task.Canceled += (s, e) => canceled++;
        task.Progress += (s, e) => progress++;
        task.Finished += (s, e) => finished = true;

        // Cancel is requested before Run. The task still reports one step and raises Canceled
        // twice, but never raises Finished.
        task.CancelTask();
        task.Run();

        Assert.Equal(2, canceled);
        Assert.Equal(1, progress);
        Assert.False(finished);
    }

    [Fact]
    public void ProjectExecutor_EmptyTree_Finishes()
    {
        // A project with only its root node finishes without failure.
        var exec = new ProjectExecutor(Projects.Bare());

        exec.Execute();

        Assert.True(exec.TaskFinished);
        Assert.False(exec.TaskFailed);
    }

    [Fact]
    public void ProjectExecutor_BrokenNode_ReportsFailure()
    {
        var project = Projects.Bare();
        // The node holds no app, so running the tree fails. Execute records the failure in
        // FailedException and the flags rather than throwing.
        project.RootNode.Children.Add(new EmptyAppNode(project) { ParentHandler = project.RootNode });
        var exec = new ProjectExecutor(project);

        exec.Execute();

        Assert.True(exec.TaskFailed);
        Assert.False(exec.TaskFinished);
        Assert.NotNull(exec.FailedException);
    }

    [Fact]
    public void ExecuteTask_ResumesDatabaseCanceledByEarlierRun()
    {
        using var dir = new TempDir();
        var project = Projects.WithDatabase(dir);
        // While a cancel is pending, CancelCallback returns true, and running the branch task must
        // reset it to false.
        project.Database.CancelOperation();
        Assert.True(project.Database.CancelCallback(0, 0, 0, DateTime.Now));

        project.RootNode.GetBranchExecuteTask().Run();

        Assert.False(project.Database.CancelCallback(0, 0, 0, DateTime.Now));
        project.Database.Close();
    }
}
