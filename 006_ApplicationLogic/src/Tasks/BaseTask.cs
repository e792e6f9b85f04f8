using ApplicationLogic.Tree;
using System;
using static ApplicationLogic.Tasks.TaskEventArgs;

namespace ApplicationLogic.Tasks
{
    /// <summary>
    /// What both task kinds share: their events and the progress steps. A task is run by Run
    /// (on the caller's thread) or Start (on a worker thread); its DoAction raises the events.
    /// </summary>
    public abstract class BaseTask
    {
        public event EventHandler<TaskUpdateEventArgs> Updated;
        public event EventHandler<TaskProgressEventArgs> Progress;
        public event EventHandler<TaskFinishedEventArgs> Finished;
        public event EventHandler<TaskFailedEventArgs> Failed;
        public event EventHandler<TaskCanceledEventArgs> Canceled;
        public event EventHandler<TaskGenericUpdatePatternSetEventArgs> GenericUpdatePatternSet;

        /// <summary>Steps announced in addition to the ones a caller reports itself.</summary>
        public int AdditionalProgressSteps { get; private set; }

        public void AddProgressSteps(int steps)
        {
            AdditionalProgressSteps += steps;
        }

        public void RaiseUpdateEvent(TaskUpdateEventArgs e)
        {
            Updated?.Invoke(this, e);
        }

        public void RaiseUpdateEvent(string message, bool writeToLog)
        {
            RaiseUpdateEvent(new TaskUpdateEventArgs(this, message, writeToLog));
        }

        /// <summary>
        /// current: the step being done; done: the steps done; total: all steps; start: when the
        /// work began (for the time estimate).
        /// </summary>
        public void RaiseProgressEvent(int current, int done, int total, DateTime start)
        {
            Progress?.Invoke(this, new TaskProgressEventArgs(this, current, done, total, start));
        }

        public void RaiseFinishedEvent(TaskFinishedEventArgs e)
        {
            Finished?.Invoke(this, e);
        }

        public void RaiseFailedEvent(TaskFailedEventArgs e)
        {
            Failed?.Invoke(this, e);
        }

        public void RaiseCanceledEvent(TaskCanceledEventArgs e)
        {
            Canceled?.Invoke(this, e);
        }

        public void RaiseGenericUpdatePatternSetEvent(AppNodeHandler nodeHandler, bool isBranch)
        {
            GenericUpdatePatternSet?.Invoke(this, new TaskGenericUpdatePatternSetEventArgs(this, nodeHandler, isBranch));
        }

        /// <summary>Runs the task on the caller's thread and returns when it is done.</summary>
        public abstract void Run();

        /// <summary>Runs the task on a worker thread.</summary>
        public System.Threading.Tasks.Task Start()
        {
            return System.Threading.Tasks.Task.Run(Run);
        }
    }
}
