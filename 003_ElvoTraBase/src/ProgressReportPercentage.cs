/*
 * Immutable percentage reports, plus a sink that discards them.
 */
using System;

namespace ElvoTra.Base {
    public class ProgressReportPercentage : IProgressReportPercentage {
        public string Text { get; } = "";

        public ProgressReportPercentage(double aPercentage, string aText = "") {
            Percentage = aPercentage;
            Text = aText;
        }
        /// <summary>
        /// The result is a percentage: step 3 of 12 gives 25. Zero steps give Infinity or NaN, not
        /// an exception.
        /// </summary>
        public ProgressReportPercentage(long aStep, long aNumSteps, string aText = "") {
            Percentage = aStep / (double)aNumSteps * 100;
            Text = aText;
        }
        public double Percentage {
            get;

        }
    }

    /// <summary>
    /// Swallows every report, for callers that need an IProgress but no display.
    /// </summary>
    public class ProgressReportPercentageDummy : IProgress<IProgressReportPercentage> {
        void IProgress<IProgressReportPercentage>.Report(IProgressReportPercentage value) {
        }
    }
}
