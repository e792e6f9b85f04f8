/*
 * Executes a node and its whole subtree depth-first as one cancelable task. DoAction prepares the
 * run as the base class does, seeds the heartbeat step count from CountNodesToRun, and then calls
 * ExecuteBranch recursively from the root. For each app node, the project culture is applied, the
 * app's runtime culture is swapped in around Execute, and the project culture is then put back.
 * Descent into a node's children stops after a missing-reference validation error, when a live
 * app's status is no longer ExecutionPending, or when a switch evaluates false. Cancellation is
 * checked only between nodes; the canceled event is raised at most once per run, and when it is
 * raised the finished event is suppressed.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Tree;
using OAAppFrame;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using static ApplicationLogic.Tasks.TaskEventArgs;

namespace ApplicationLogic.Tasks
{
    /// <summary>
    /// Reuses the base constructor and the NodeHandler property; the cancel and run logic are its
    /// own.
    /// </summary>
    public class ExecuteBranchTask : ExecuteAppTask
    {
        public ExecuteBranchTask(ExecutableNodeHandler nodeHandler) : base(nodeHandler)
        {
        }

        /// <summary>
        /// When true, an app that is already Executed and has table results is not run again, but
        /// its children are still walked; the same flag is passed to CountNodesToRun for the step
        /// count.
        /// </summary>
        public bool SkipExecutedApps { get; set; }

        /// <summary>
        /// Reset at the start of each DoAction. It stops nested recursion levels from each raising
        /// a canceled event, and it suppresses the finished event.
        /// </summary>
        private bool canceledEventRaised;

        /// <summary>
        /// Unlike the base class, no event is raised here; the walk raises the canceled event when
        /// it next checks the token.
        /// </summary>
        public override void CancelTask()
        {
            Logging.TraceEnterMethods();
            CancellationTokenSource.Cancel();
            NodeHandler.Project.Database.CancelOperation();
            Logging.TraceLeaveMethods();
        }

        protected override void DoAction(CancellationToken token)
        {
            // A cancel of an earlier run leaves the database stopped; this run resumes it.
            NodeHandler.Project?.Database?.ResumeOperations();
            string currDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Directory.SetCurrentDirectory(currDirectory);

            ExecutionHeartbeat.BeginExecution();
            canceledEventRaised = false;
            try
            {
                // If counting throws, the stored value stays at the 0 written by BeginExecution,
                // so StepsRemaining reads null for this run.
                try
                {
                    ExecutionHeartbeat.SetStepsRemaining(NodeHandler.CountNodesToRun(SkipExecutedApps));
                }
                catch
                {
                    // Best-effort hint only.
                }

                NodeHandler.Project?.EnterWorkingDirectory();
                Logging.TraceEnterMethods();
                // Starts the walk from the root; NodeHandler is reassigned to each executable
                // child during the walk.
                ExecuteBranch(NodeHandler, token);
                if (!canceledEventRaised)
                {
                    RaiseFinishedEvent(new TaskFinishedEventArgs(this));
                }
                Logging.TraceLeaveMethods();
            }
            catch (Exception exception)
            {
                // Any exception not caught inside ExecuteBranch unwinds every recursion level and
                // ends the whole walk as one failure.
                RaiseFailedEvent(new TaskFailedEventArgs(this, exception));
            }
            finally
            {
                ExecutionHeartbeat.EndExecution();
                Directory.SetCurrentDirectory(currDirectory);
                NodeHandler.Project?.Application?.RestoreStartupCulture();
            }
        }

        /// <summary>
        /// Recursive walk. The project culture is read through the NodeHandler property, which the
        /// loop below sets to the child before each nested call. The culture is applied again at
        /// every node, so an app culture never carries over to the next node.
        /// </summary>
        private void ExecuteBranch(ExecutableNodeHandler nodeHandler, CancellationToken token)
        {
            CultureInfo projectExecutionCulture = NodeHandler.Project.GetCultureForExecution();
            if (projectExecutionCulture != null)
            {
                CultureInfo.DefaultThreadCurrentCulture = projectExecutionCulture;
                Thread.CurrentThread.CurrentCulture = projectExecutionCulture;
            }
            else
            {
                projectExecutionCulture = CultureInfo.CurrentCulture;
            }
            string displayNameExtraInfo = string.Empty;
            try
            {
                if (nodeHandler is AppNodeHandler appNodeHandlerForCultureInfo)
                {
                    CultureInfo appEffectiveStartupCulture = appNodeHandlerForCultureInfo.GetCultureInfoForRuntime();
                    if (appEffectiveStartupCulture != null && !appEffectiveStartupCulture.Equals(projectExecutionCulture) && !string.IsNullOrWhiteSpace(appEffectiveStartupCulture.Name))
                    {
                        displayNameExtraInfo = string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_HeadlessModeAppNodeProjectCulture, appEffectiveStartupCulture);
                    }
                }
            }
            catch
            {
                displayNameExtraInfo = string.Empty;
            }
            // An update event is raised for every node visited, including non-app nodes.
            RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Executing, nodeHandler.DisplayName) + displayNameExtraInfo, true));
            if (nodeHandler is AppNodeHandler appNodeHandler)
            {
                bool executeAppNodeHandler = true;
                // All three conditions must hold to skip: SkipExecutedApps is set, the App exists,
                // and it is Executed with table results.
                if (SkipExecutedApps && appNodeHandler.App != null && appNodeHandler.App.ExecutionStatus == BaseApp.Status.Executed && appNodeHandler.App.HasTableResults)
                {
                    executeAppNodeHandler = false;
                }
                if (executeAppNodeHandler)
                {
                    CultureInfo scriptAppliedCulture = appNodeHandler.GetCultureInfoForRuntime();
                    // Unlike the base class, a null App is not counted as live here, so that node
                    // does not lower the step count.
                    bool executesLiveApp = appNodeHandler.App != null && !appNodeHandler.App.IsFrozen;
                    // Each app overwrites the heartbeat's current node id; EndStep in the finally
                    // block clears it again.
                    ExecutionHeartbeat.BeginStep(appNodeHandler.LocalID);
                    try
                    {
                        RaiseGenericUpdatePatternSetEvent(appNodeHandler, true);
                        if (scriptAppliedCulture != null)
                        {
                            CultureInfo.DefaultThreadCurrentCulture = scriptAppliedCulture;
                            Thread.CurrentThread.CurrentCulture = scriptAppliedCulture;
                        }
                        appNodeHandler.Execute(this);
                    }
                    catch (ValidationException validationException) when (validationException.Code == ValidationStatus.ValidationCode.ReferencedObjectMissing)
                    {
                        // A missing referenced object fails only this app. The error is recorded
                        // as a result, the status image is refreshed, and the method returns
                        // without visiting this node's children; the caller's loop then goes on
                        // with the siblings.
                        if (scriptAppliedCulture != null && projectExecutionCulture != null)
                        {
                            CultureInfo.DefaultThreadCurrentCulture = projectExecutionCulture;
                            Thread.CurrentThread.CurrentCulture = projectExecutionCulture;
                        }
                        appNodeHandler.App.ExecutionStatus = BaseApp.Status.Failed;
                        appNodeHandler.App.CreateResult(Application.LanguageHandler.AllText.Labels.T_Error, new ExceptionDataObject(validationException), null);
                        appNodeHandler.UpdateProperty("StatusImage");
                        return;
                    }
                    finally
                    {
                        // Mark the step done - but only for a live app that is not a frozen stub.
                        if (executesLiveApp)
                        {
                            ExecutionHeartbeat.StepDone();
                        }
                        // Clears the node id and step start, so between apps the heartbeat shows
                        // no current step.
                        ExecutionHeartbeat.EndStep();
                    }
                    if (scriptAppliedCulture != null && projectExecutionCulture != null)
                    {
                        CultureInfo.DefaultThreadCurrentCulture = projectExecutionCulture;
                        Thread.CurrentThread.CurrentCulture = projectExecutionCulture;
                    }
                    // 10/26/25 set app execution status to executed
                    // but only if not frozen
                    if (appNodeHandler.App.IsFrozen == false)
                    {
                        // For a live app, ExecutionPending after Execute becomes Aborted if
                        // cancellation arrived during the run, otherwise Executed. Any other
                        // status returns here and skips the children. Frozen apps bypass this
                        // check entirely.
                        if (appNodeHandler.App.ExecutionStatus == BaseApp.Status.ExecutionPending)
                        {
                            appNodeHandler.App.ExecutionStatus = token.IsCancellationRequested ? BaseApp.Status.Aborted : BaseApp.Status.Executed;
                        }
                        else
                        {
                            return;
                        }
                    }
                    // 10/03/24 switch node handling - after setting of app execution status (!)
                    if (appNodeHandler.IsSwitch)
                    {
                        // if it is a frozen stub: only UI update, no script evaluation
                        bool evaluateSwitch = appNodeHandler.EvaluateSwitch(this, !appNodeHandler.App.IsFrozen);
                        // A frozen app's switch is evaluated without running its script. A false
                        // result reports the branch as skipped and returns, so the switch's
                        // children are not run.
                        RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(evaluateSwitch ? Application.LanguageHandler.AllText.Messages.Informations.T1_SwitchBranchRuns : Application.LanguageHandler.AllText.Messages.Informations.T1_SwitchBranchSkipped, nodeHandler.DisplayName), true));
                        if (!evaluateSwitch)
                        {
                            return;
                        }
                    }
                    // abort signal?
                    if (token.IsCancellationRequested)
                    {
                        // Cancellation seen after an app's run stops before its children are
                        // visited.
                        RaiseCanceledEventOnce();
                        return;
                    }
                }
            }
            // children
            foreach (BaseNodeHandler child in nodeHandler.Children)
            {
                // abort signal?
                if (token.IsCancellationRequested)
                {
                    // Checked before each child. When an inner level returns on cancel, the
                    // parent's loop sees the token at its next child and returns as well, and
                    // RaiseCanceledEventOnce raises nothing further.
                    RaiseCanceledEventOnce();
                    return;
                }
                // Executable node?
                if (child is ExecutableNodeHandler executableChild)
                {
                    // Non-executable children are skipped together with their whole subtree.
                    // NodeHandler is not reset after the child returns, so it ends the walk
                    // pointing at the last executable node visited.
                    NodeHandler = executableChild;
                    ExecuteBranch(executableChild, token);
                }
            }
        }

        /// <summary>
        /// The first check that sees cancellation raises the event; every later check while the
        /// recursion unwinds only returns.
        /// </summary>
        private void RaiseCanceledEventOnce()
        {
            if (canceledEventRaised)
            {
                return;
            }
            canceledEventRaised = true;
            RaiseCanceledEvent(new TaskCanceledEventArgs(this));
        }
    }
}
