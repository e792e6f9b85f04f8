using ApplicationLogic.Tree;
using System;

namespace ApplicationLogic.Tasks
{
    /// <summary>
    /// Base of the event arguments a task raises; the nested classes are the concrete kinds
    /// (callers import them with <c>using static ApplicationLogic.Tasks.TaskEventArgs</c>).
    /// </summary>
    public class TaskEventArgs : EventArgs
    {
        public object Task { get; }

        public TaskEventArgs(object task)
        {
            Task = task;
        }

        public class TaskUpdateEventArgs : TaskEventArgs
        {
            public string Message { get; }
            public bool WriteToLog { get; }

            public TaskUpdateEventArgs(object task, string message, bool writeToLog) : base(task)
            {
                Message = message;
                WriteToLog = writeToLog;
            }
        }

        public class TaskProgressEventArgs : TaskEventArgs
        {
            public int Current { get; }
            public int Done { get; }
            public int Total { get; }
            public double Percent { get; }
            public TimeSpan Elapsed { get; }
            /// <summary>Estimated rest, from the time the done steps took; zero while nothing is done.</summary>
            public TimeSpan Remaining { get; }

            public TaskProgressEventArgs(object task, int current, int done, int total, DateTime start) : base(task)
            {
                Current = current;
                Done = done;
                Total = total;
                Percent = total > 0 ? Math.Min(100.0, 100.0 * done / total) : 0.0;
                Elapsed = DateTime.Now - start;
                Remaining = done > 0 && total > done ? TimeSpan.FromTicks(Elapsed.Ticks / done * (total - done)) : TimeSpan.Zero;
            }
        }

        public class TaskFinishedEventArgs : TaskEventArgs
        {
            public TaskFinishedEventArgs(object task) : base(task) { }
        }

        public class TaskFailedEventArgs : TaskEventArgs
        {
            public Exception Exception { get; }

            public TaskFailedEventArgs(object task, Exception exception) : base(task)
            {
                Exception = exception;
            }
        }

        public class TaskCanceledEventArgs : TaskEventArgs
        {
            public TaskCanceledEventArgs(object task) : base(task) { }
        }

        /// <summary>
        /// Tells a view that an app node starts to run (alone or as part of a branch).
        /// </summary>
        public class TaskGenericUpdatePatternSetEventArgs : TaskEventArgs
        {
            public AppNodeHandler NodeHandler { get; }
            public bool IsBranch { get; }

            public TaskGenericUpdatePatternSetEventArgs(object task, AppNodeHandler nodeHandler, bool isBranch) : base(task)
            {
                NodeHandler = nodeHandler;
                IsBranch = isBranch;
            }
        }
    }
}
