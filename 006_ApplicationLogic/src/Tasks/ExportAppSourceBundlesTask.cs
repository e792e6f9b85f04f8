/*
 * Exports each given app's source bundle under a target folder as a cancelable task. Each app is
 * passed to AppSourceBundleExporter.Export, and the outcome is sorted into one of three tallies:
 * an exported count plus a script-file total, a skipped list with the exporter's reason, or a
 * failed list with the exception message. One app's exception does not stop the others. Progress
 * is reported after each app, and cancellation is checked only then, so the app in progress always
 * finishes. An empty app list or a blank target folder finishes at once without exporting
 * anything.
 */
using ApplicationLogic.Apps;
using OAAppFrame;
using System;
using System.Collections.Generic;
using System.Threading;
using static ApplicationLogic.Tasks.TaskEventArgs;

namespace ApplicationLogic.Tasks
{
    public class ExportAppSourceBundlesTask : BaseCancelableTask
    {
        /// <summary>
        /// Null entries are dropped in the constructor, so the loop can read app.Name without a
        /// check.
        /// </summary>
        private readonly List<BaseApp> _apps = new List<BaseApp>();
        private readonly string _targetRootFolder;
        /// <summary>
        /// Captured at construction, so progress timing counts from when the task was created, not
        /// from when DoAction starts.
        /// </summary>
        private readonly DateTime _start = DateTime.Now;

        public List<(string appName, AppSourceBundleSkipReason reason)> SkippedApps { get; } = new List<(string, AppSourceBundleSkipReason)>();
        public List<(string appName, string errorMessage)> FailedApps { get; } = new List<(string, string)>();
        public string TargetRootFolder => _targetRootFolder;
        public int ExportedCount { get; private set; }
        public int ScriptFileCount { get; private set; }
        /// <summary>
        /// Set only by the DoAction loop when it sees the token, not by CancelTask.
        /// </summary>
        public bool WasCanceled { get; private set; }

        public ExportAppSourceBundlesTask(IEnumerable<BaseApp> apps, string targetRootFolder)
        {
            _targetRootFolder = targetRootFolder;
            if (apps != null)
            {
                foreach (BaseApp app in apps)
                {
                    if (app != null)
                    {
                        _apps.Add(app);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the token and raises the canceled event right away; the loop stops after the
        /// current app.
        /// </summary>
        public override void CancelTask()
        {
            Logging.TraceEnterMethods();
            CancellationTokenSource.Cancel();
            RaiseCanceledEvent(new TaskCanceledEventArgs(this));
            Logging.TraceLeaveMethods();
        }

        protected override void DoAction(CancellationToken token)
        {
            try
            {
                Logging.TraceEnterMethods();
                if (_apps.Count == 0 || string.IsNullOrWhiteSpace(_targetRootFolder))
                {
                    RaiseFinishedEvent(new TaskFinishedEventArgs(this));
                    return;
                }
                int counter = 0;
                foreach (BaseApp app in _apps)
                {
                    RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_ExportingApp, app.Name), true));
                    try
                    {
                        AppSourceBundleExportResult result = AppSourceBundleExporter.Export(app, _targetRootFolder);
                        if (result.Written)
                        {
                            ExportedCount++;
                            ScriptFileCount += result.ScriptCount;
                        }
                        else
                        {
                            SkippedApps.Add((app.Name, result.SkipReason));
                        }
                    }
                    catch (Exception appExportException)
                    {
                        FailedApps.Add((app.Name, appExportException.Message));
                    }
                    counter++;
                    // After the first of three apps, this reports (1, 1, 3).
                    RaiseProgressEvent(counter, counter, _apps.Count, _start);
                    // Checked after the progress report, so a cancel that arrives during the last
                    // app still ends with the canceled event rather than the finished event.
                    if (token.IsCancellationRequested)
                    {
                        WasCanceled = true;
                        RaiseCanceledEvent(new TaskCanceledEventArgs(this));
                        return;
                    }
                }
                RaiseFinishedEvent(new TaskFinishedEventArgs(this));
                Logging.TraceLeaveMethods();
            }
            catch (Exception exception)
            {
                // Catches errors outside the per-app try, such as a failure while raising the
                // update event.
                RaiseFailedEvent(new TaskFailedEventArgs(this, exception));
            }
        }
    }
}
