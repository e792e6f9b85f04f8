/*
 * Runs a supplied Func<T> as a non-cancelable task and keeps its return value for GetResult.
 * Exceptions, including the one thrown by invoking a null Func, are reported as a failed event.
 * The finished event is raised in every case, so after a failure it follows the failed event, and
 * Result keeps its earlier value, which is default(T) for a fresh task.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Tree;
using System;
using System.IO.Compression;
using OAAppFrame;
using static ApplicationLogic.Tasks.TaskEventArgs;

namespace ApplicationLogic.Tasks
{
    public class NonCancelableFunctionTask<T> : BaseNonCancelableTask
    {
        public Func<T> Func;
        private T Result;

        public NonCancelableFunctionTask()
        {
        }

        public NonCancelableFunctionTask(Func<T> func)
        {
            Func = func;
        }

        public T GetResult()
        {
            return Result;
        }

        protected override void DoAction()
        {
            try
            {
                Logging.TraceEnterMethods();
                RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Executing, Application.LanguageHandler.AllText.Labels.T_FunctionCall), true));
                Result = Func.Invoke();
                Logging.TraceLeaveMethods();
            }
            catch (Exception exception)
            {
                RaiseFailedEvent(new TaskFailedEventArgs(this, exception));
            }
            finally
            {
                // Raised on success and after a failure alike.
                RaiseFinishedEvent(new TaskFinishedEventArgs(this));
            }
        }
    }
}
