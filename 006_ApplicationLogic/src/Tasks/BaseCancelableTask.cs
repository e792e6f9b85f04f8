/*
 * Gives a task one cancellation source: Run passes its token to DoAction, and CancelTask signals
 * it and raises Canceled, so DoAction only stops early where it checks the token.
 */
using System.Threading;
using static ApplicationLogic.Tasks.TaskEventArgs;

namespace ApplicationLogic.Tasks
{
    /// <summary>
    /// A task that can be canceled: CancelTask signals the token DoAction receives.
    /// </summary>
    public abstract class BaseCancelableTask : BaseTask
    {
        /// <summary>
        /// Created once per task and never replaced, so a Run after CancelTask gets an
        /// already-canceled token.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

        public bool IsCancellationRequested => CancellationTokenSource.IsCancellationRequested;

        public virtual void CancelTask()
        {
            // Canceling before raising the event lets handlers already see IsCancellationRequested
            // as true.
            CancellationTokenSource.Cancel();
            RaiseCanceledEvent(new TaskCanceledEventArgs(this));
        }

        protected abstract void DoAction(CancellationToken token);

        public override void Run()
        {
            DoAction(CancellationTokenSource.Token);
        }
    }
}
