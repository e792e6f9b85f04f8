/*
 * Runs a supplied Action as a non-cancelable task. Any exception from the Action, including the
 * one thrown when Action is null, is reported as a failed event. The finished event is raised in
 * every case, after the failed event when there was one.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Tree;
using CsvHelper;
using OAAppFrame;
using System;
using System.IO.Compression;
using static ApplicationLogic.Tasks.TaskEventArgs;

namespace ApplicationLogic.Tasks
{
    public class NonCancelableTask : BaseNonCancelableTask
    {
        /// <summary>
        /// Public field, so it can be set after construction with the parameterless constructor.
        /// </summary>
        public Action Action;

        public NonCancelableTask()
        { 
        }

        public NonCancelableTask(Action action)
        {
            Action = action;
        }

        protected override void DoAction()
        {
            try
            {
                Logging.TraceEnterMethods();
                RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Executing, Application.LanguageHandler.AllText.Labels.T_Function), true));
                Action.Invoke();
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
