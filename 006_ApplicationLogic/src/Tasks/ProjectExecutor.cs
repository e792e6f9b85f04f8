/*
 * Runs the project's root branch task and records how it ended in four properties that callers
 * read after Execute returns. Execute wires console output, the outcome flags and error logging
 * onto the task's events before calling Run. It then walks the tree with HasFailedApp, so an app
 * left in the Failed status also marks the run as failed.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Helper;
using ApplicationLogic.Tree;
using NLog;
using System;
using static ApplicationLogic.Tasks.TaskEventArgs;

namespace ApplicationLogic.Tasks
{
    /// <summary>
    /// Runs a whole project (the branch task of its root) synchronously, as the command line does,
    /// and tells how it ended. An app left failed in the tree counts as a failed run even when the
    /// branch task itself finished.
    /// </summary>
    public class ProjectExecutor
    {
        private static readonly Logger _Logger = LogManager.GetLogger("Framework");

        public Project Project { get; }
        public bool TaskFinished { get; private set; }
        public bool TaskFailed { get; private set; }
        public bool TaskCanceled { get; private set; }
        public Exception FailedException { get; private set; }

        public ProjectExecutor(Project project)
        {
            Project = project;
        }

        public void Execute()
        {
            // Reset first, so a second Execute on the same instance does not report the previous
            // run's outcome.
            TaskFinished = false;
            TaskFailed = false;
            TaskCanceled = false;
            FailedException = null;

            ExecuteBranchTask task = Project.RootNode.GetBranchExecuteTask();
            task.Updated += (s, e) =>
            {
                // Only messages flagged for the log reach the console; other updates are dropped
                // here.
                if (e.WriteToLog)
                {
                    Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine(e.Message, true));
                }
            };
            task.Finished += (s, e) => TaskFinished = true;
            task.Canceled += (s, e) => TaskCanceled = true;
            task.Failed += (s, e) =>
            {
                TaskFailed = true;
                FailedException = e.Exception;
                _Logger.Error(e.Exception);
            };
            task.Run();

            // This check runs after Run returns and can set TaskFailed alongside TaskFinished;
            // FailedException then stays null unless a Failed event also fired.
            if (HasFailedApp(Project.RootNode))
            {
                TaskFailed = true;
            }
        }

        private static bool HasFailedApp(BaseNodeHandler node)
        {
            // Depth-first, and it stops at the first failed app. An app node without an app is not
            // counted, but its children are still searched, and a null Children list ends that
            // branch.
            if (node is AppNodeHandler appNode && appNode.App != null && appNode.App.ExecutionStatus == BaseApp.Status.Failed)
            {
                return true;
            }
            if (node.Children != null)
            {
                foreach (BaseNodeHandler child in node.Children)
                {
                    if (HasFailedApp(child))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
