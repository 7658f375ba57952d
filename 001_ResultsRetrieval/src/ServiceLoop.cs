/*
 * Runs the polling routine repeatedly until cancellation, each time on a fresh PollInstruments,
 * bounding each wait and padding every cycle to at least the forced sleep.
 */
using Cannonlog;

namespace ResultsRetrieval
{
    public static class ServiceLoop
    {
        private const int forcedSleepMs = 30000;
        private const int mainRoutineTimeoutMs = 90000;

        public static bool PollInstrumentTask()
        {
            PollInstruments pollInstruments = new PollInstruments();
            return pollInstruments.Run();
        }

        public static async Task StartThread(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                WithinTheWhileLoop(PollInstrumentTask, forcedSleepMs, mainRoutineTimeoutMs);
            }
        }

        /// <summary>
        /// Returns true whenever the routine finished within the timeout, whatever it returned. A
        /// timed-out task is not stopped and may still be running when the next cycle starts. A
        /// routine that throws is logged and returns false, so the loop goes on.
        /// </summary>
        public static bool WithinTheWhileLoop(Func<bool> mainRoutine, int forcedSleepMs, int mainRoutineTimeoutMs)
        {
            DateTime beforeMainRoutine = DateTime.Now;
            Log.Info("\n*********************** RESULTS RETRIEVAL *************************");
            Log.Info("\n*********************** MAIN ROUTINE START *************************");

            Task<bool> mainRoutineTask = Task.Run(() => mainRoutine());

            bool mainRoutineSuccess;

            try
            {
                if (mainRoutineTask.Wait(mainRoutineTimeoutMs))
                {
                    Log.Info("Main routine success.");
                    mainRoutineSuccess = true;
                }
                else
                {
                    Log.Error("Main routine timed out.");
                    mainRoutineSuccess = false;
                }
            }
            catch (AggregateException ex)
            {
                Log.Error("Main routine failed.\n" + ex.InnerException);
                mainRoutineSuccess = false;
            }

            TimeSpan timeElapsed = DateTime.Now - beforeMainRoutine;
            // A routine taking 12000 ms leaves 18000 ms of sleep; past 30000 ms, no sleep happens.
            int remainingSleepMs = forcedSleepMs - (int)timeElapsed.TotalMilliseconds;

            if (remainingSleepMs > 0)
            {
                Log.Info($"Remaining ms: {remainingSleepMs}");
                Thread.Sleep(remainingSleepMs);
            }

            return mainRoutineSuccess;
        }
    }
}
