/*
 * Runs one executable node as a cancelable task. It resumes the project database, points the
 * process working directory at the assembly folder, and applies the project's execution culture.
 * For an app node it also switches to the app's runtime culture around the execute call, then
 * switches back. ExecutionHeartbeat is bracketed by BeginExecution/EndExecution for the whole run
 * and by BeginStep/EndStep around the call, so a poller can see the current node and how long it
 * has been running. Update, finished and failed events are raised from here, and the finally block
 * restores the directory and the application startup culture whatever the outcome.
 */
using ApplicationLogic.Exceptions;
using ApplicationLogic.Tree;
using OAAppFrame;
using System;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Threading;
using static ApplicationLogic.Tasks.TaskEventArgs;

namespace ApplicationLogic.Tasks
{
    /// <summary>
    /// Base of ExecuteBranchTask, which replaces both CancelTask and DoAction but reuses
    /// NodeHandler.
    /// </summary>
    public class ExecuteAppTask : BaseCancelableTask
    {
        /// <summary>
        /// Subclasses may reassign this; ExecuteBranchTask points it at each child as it walks the
        /// tree.
        /// </summary>
        public ExecutableNodeHandler NodeHandler { get; protected set; }

        public ExecuteAppTask(ExecutableNodeHandler nodeHandler)
        {
            NodeHandler = nodeHandler;
        }

        /// <summary>
        /// Cancels the token first, then stops the project database, then raises the canceled event
        /// straight away rather than leaving it to DoAction.
        /// </summary>
        public override void CancelTask()
        {
            Logging.TraceEnterMethods();
            CancellationTokenSource.Cancel();
            NodeHandler.Project.Database.CancelOperation();
            RaiseCanceledEvent(new TaskCanceledEventArgs(this));
            Logging.TraceLeaveMethods();
        }

        protected override void DoAction(CancellationToken token)
        {
            // A cancel of an earlier run leaves the database stopped; this run resumes it.
            NodeHandler.Project?.Database?.ResumeOperations();
            // Folder of the running assembly; it is applied before the run and again in the
            // finally block, after EnterWorkingDirectory may have moved the process elsewhere.
            string currDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            CultureInfo projectExecutionCulture = NodeHandler.Project.GetCultureForExecution();
            if (projectExecutionCulture != null)
            {
                CultureInfo.DefaultThreadCurrentCulture = projectExecutionCulture;
                Thread.CurrentThread.CurrentCulture = projectExecutionCulture;
            }
            else
            {
                // With no project culture, the thread's current culture becomes the value to
                // switch back to after an app culture override.
                projectExecutionCulture = CultureInfo.CurrentCulture;
            }
            CultureInfo scriptApplicationCulture = null;
            Directory.SetCurrentDirectory(currDirectory);

            // Resets the step state and stores 0 steps, which reads as unknown; the finally block
            // pairs it with EndExecution.
            ExecutionHeartbeat.BeginExecution();
            try
            {
                NodeHandler.Project?.EnterWorkingDirectory();
                Logging.TraceEnterMethods();
                // Only an app node whose App is not frozen gets the pattern-set event.
                if (NodeHandler is AppNodeHandler appHandlerForUi && !appHandlerForUi.App.IsFrozen)
                {
                    RaiseGenericUpdatePatternSetEvent(appHandlerForUi, false);
                }
                string displayNameExtraInfo = string.Empty;
                // The culture suffix is display text only, so any exception just leaves it empty
                // and the run goes on. It is added only for a named app culture that differs from
                // the project culture; the invariant culture has an empty Name and is never shown.
                try
                {
                    if (NodeHandler is AppNodeHandler appNodeHandlerForCultureInfo)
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
                RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Executing, NodeHandler.DisplayName) + displayNameExtraInfo, true));
                if (NodeHandler is AppNodeHandler appNodeHandler)
                {
                    scriptApplicationCulture = appNodeHandler.GetCultureInfoForRuntime();
                }
                if (scriptApplicationCulture != null)
                {
                    CultureInfo.DefaultThreadCurrentCulture = scriptApplicationCulture;
                    Thread.CurrentThread.CurrentCulture = scriptApplicationCulture;
                }
                AppNodeHandler stepNodeHandler = NodeHandler as AppNodeHandler;
                // A non-app node or an app with a null App counts as live. SetStepsRemaining(1)
                // stores 2, StepDone lowers it to 1, and StepsRemaining then reads 0; a frozen app
                // gets 0 from the start.
                bool executesLiveApp = stepNodeHandler?.App == null
                    || !stepNodeHandler.App.IsFrozen;
                ExecutionHeartbeat.SetStepsRemaining(executesLiveApp ? 1 : 0);
                ExecutionHeartbeat.BeginStep(stepNodeHandler?.LocalID);
                // The finally block closes the heartbeat step even when Execute throws, before the
                // outer catch reports the failure.
                try
                {
                    NodeHandler.Execute(this);
                }
                finally
                {
                    if (executesLiveApp)
                    {
                        ExecutionHeartbeat.StepDone();
                    }
                    ExecutionHeartbeat.EndStep();
                }
                // Switches back to the project culture only when an app culture was applied.
                if (scriptApplicationCulture != null && projectExecutionCulture != null)
                {
                    CultureInfo.DefaultThreadCurrentCulture = projectExecutionCulture;
                    Thread.CurrentThread.CurrentCulture = projectExecutionCulture;
                }
                RaiseFinishedEvent(new TaskFinishedEventArgs(this));
                Logging.TraceLeaveMethods();
                
            }
            catch (Exception e)
            {
                // The failure path also undoes the app culture before reporting, so the thread
                // does not keep it.
                if (scriptApplicationCulture != null && projectExecutionCulture != null)
                {
                    CultureInfo.DefaultThreadCurrentCulture = projectExecutionCulture;
                    Thread.CurrentThread.CurrentCulture = projectExecutionCulture;
                }
                // Exceptions from the node are reported as a failed event and not rethrown to the
                // caller.
                RaiseFailedEvent(new TaskFailedEventArgs(this, e)); 
            }
            finally
            {
                ExecutionHeartbeat.EndExecution();
                Directory.SetCurrentDirectory(currDirectory);
                // The application-level culture reset runs last, after the directory is restored,
                // on success and on failure.
                NodeHandler.Project?.Application?.RestoreStartupCulture();
            }
        }
    }
}
