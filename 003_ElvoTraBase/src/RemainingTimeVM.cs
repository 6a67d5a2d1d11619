using System;
using System.Diagnostics;

namespace ElvoTra.Base
{
    /// <summary>
    /// Estimates the time left from the percentage reached since the start time, assuming a
    /// constant rate.
    /// </summary>
    public class RemainingTimeVM : VMBase, IDisposable
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private string remainingTimeText = "";

        public string RemainingTimeText
        {
            get => remainingTimeText;
            private set
            {
                if (remainingTimeText != value)
                {
                    remainingTimeText = value;
                    PropChanged();
                }
            }
        }

        public void ResetStartTime()
        {
            stopwatch.Restart();
            RemainingTimeText = "";
        }

        /// <summary>
        /// aPercentage from 0 to 100; no estimate is shown before one percent or two seconds.
        /// </summary>
        public void SetPercentage(double aPercentage)
        {
            var elapsed = stopwatch.Elapsed;
            if (aPercentage < 1 || aPercentage > 100 || elapsed.TotalSeconds < 2)
            {
                RemainingTimeText = "";
                return;
            }
            var remaining = TimeSpan.FromSeconds(elapsed.TotalSeconds * (100 - aPercentage) / aPercentage);
            RemainingTimeText = "Remaining: " + (remaining.TotalHours >= 1 ? remaining.ToString(@"h\:mm\:ss") : remaining.ToString(@"m\:ss"));
        }

        public void Dispose()
        {
            stopwatch.Stop();
        }
    }
}
