/*
 * Keeps a process-wide, lock-free record of execution progress that the execute tasks write and
 * another thread can poll. Every field is read and written through Volatile; Stopwatch timestamps
 * use 0 to mean unset. Readers turn the stored timestamps into elapsed milliseconds through AgeOf.
 * Runs are bracketed with BeginExecution/EndExecution and nodes with BeginStep/EndStep. The
 * remaining-step count is stored off by one, so that 0 can mean unknown.
 */
using System.Diagnostics;
using System.Threading;

namespace ApplicationLogic.Tasks
{
    public static class ExecutionHeartbeat
    {
        private static long _uiSeenAt;
        private static long _runSeenAt;
        private static long _executingSince;
        private static long _stepsRemaining;
        private static long _stepStartedAt;
        /// <summary>
        /// Null between steps and outside a run.
        /// </summary>
        private static string _currentNodeId;

        public static void BeatUi()
        {
            Volatile.Write(ref _uiSeenAt, Stopwatch.GetTimestamp());
        }

        public static void ClearUi()
        {
            Volatile.Write(ref _uiSeenAt, 0L);
        }

        public static void BeatRun()
        {
            Volatile.Write(ref _runSeenAt, Stopwatch.GetTimestamp());
        }

        public static void BeginExecution()
        {
            // Also clears the run beat, so RunIdleMs reads null until the first BeatRun of this
            // run.
            Volatile.Write(ref _executingSince, Stopwatch.GetTimestamp());
            Volatile.Write(ref _runSeenAt, 0L);
            EndStep();
            Volatile.Write(ref _stepsRemaining, 0L);
        }

        public static void EndExecution()
        {
            Volatile.Write(ref _executingSince, 0L);
            Volatile.Write(ref _runSeenAt, 0L);
            EndStep();
            Volatile.Write(ref _stepsRemaining, 0L);
        }

        /// <summary>
        /// Example: SetStepsRemaining(3) stores 4 and StepsRemaining reads 3; a negative count
        /// stores 0 and reads null.
        /// </summary>
        public static void SetStepsRemaining(int steps)
        {
            // 0 means "unknown", so the stored value is shifted by one.
            Volatile.Write(ref _stepsRemaining, steps < 0 ? 0L : steps + 1L);
        }

        /// <summary>
        /// Compare-and-swap loop that lowers the count by one, retrying if another thread changed
        /// it in between. It never goes below a stored 1 (reads 0) and never touches a stored 0
        /// (unknown). For example, stored 2 becomes 1, and further calls do nothing.
        /// </summary>
        public static void StepDone()
        {
            long current;
            do
            {
                current = Volatile.Read(ref _stepsRemaining);
                if (current <= 1L)
                {
                    return;
                }
            }
            while (Interlocked.CompareExchange(ref _stepsRemaining, current - 1L, current) != current);
        }

        public static void BeginStep(string nodeId)
        {
            Volatile.Write(ref _stepStartedAt, Stopwatch.GetTimestamp());
            Volatile.Write(ref _currentNodeId, nodeId);
        }

        public static void EndStep()
        {
            Volatile.Write(ref _currentNodeId, null);
            Volatile.Write(ref _stepStartedAt, 0L);
        }

        public static bool IsExecuting => Volatile.Read(ref _executingSince) != 0L;

        public static long? UiIdleMs => AgeOf(Volatile.Read(ref _uiSeenAt));

        public static long? RunIdleMs => AgeOf(Volatile.Read(ref _runSeenAt));

        public static int? StepsRemaining
        {
            get
            {
                long stored = Volatile.Read(ref _stepsRemaining);
                if (stored != 0L)
                {
                    return (int)(stored - 1L);
                }
                return null;
            }
        }

        public static long? CurrentStepRunningMs => AgeOf(Volatile.Read(ref _stepStartedAt));

        public static string CurrentNodeId => Volatile.Read(ref _currentNodeId);

        /// <summary>
        /// Multiplies before dividing to keep millisecond precision. With a Frequency of
        /// 10,000,000, an elapsed 25,000,000 ticks gives 2500 ms. A negative difference is clamped
        /// to 0 and an unset stamp gives null.
        /// </summary>
        private static long? AgeOf(long stamp)
        {
            if (stamp == 0L)
            {
                return null;
            }
            long elapsed = Stopwatch.GetTimestamp() - stamp;
            if (elapsed < 0L)
            {
                elapsed = 0L;
            }
            return elapsed * 1000L / Stopwatch.Frequency;
        }
    }
}
