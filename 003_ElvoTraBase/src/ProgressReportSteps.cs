/*
 * Tracks progress as a step count against a maximum and passes the whole object to an optional
 * IProgress sink when the step, maximum or text changes. The step counter is read and written
 * through Interlocked so several threads can advance it. A lock-guarded flag stops
 * AddToCurrentStep from starting a second report while one is running; increments made meanwhile
 * still count but raise no report.
 */
using System;
using System.Threading;

namespace ElvoTra.Base
{
    public class ProgressReportSteps : IProgressReportPercentage
    {
        private readonly IProgress<IProgressReportPercentage> reportOnChangeProgress;

        private long maxSteps;
        private long currentStep;

        private readonly object aLockObject = new object();

        private bool callingReport;

        private string text = "";

        public ProgressReportSteps(IProgress<IProgressReportPercentage> aReportOnChangeProgress = null)
        {
            this.reportOnChangeProgress = aReportOnChangeProgress;
        }

        public ProgressReportSteps(long aMaxSteps, IProgress<IProgressReportPercentage> aReportOnChangeProgress = null) : this(aReportOnChangeProgress)
        {
            this.MaxSteps = aMaxSteps;
        }

        public double Percentage
        {
            get
            {
                if (this.MaxSteps > 0)
                {
                    // Multiplying by 1.0 forces floating-point division, so 1 of 3 steps gives
                    // 33.33 rather than 0; 3 of 12 gives 25.
                    return 100 * (this.CurrentStep * 1.0) / this.MaxSteps;
                }
                // A maximum of zero or less yields 0 instead of dividing by zero.
                return 0;
            }
        }

        public long MaxSteps
        {
            get { return this.maxSteps; }
            set 
            { 
                // The reset goes through the CurrentStep setter, so a report fires before the new
                // maximum is stored, and a listener then reads Percentage as 0.
                this.CurrentStep = 0; 
                this.maxSteps = value; 
            }
        }

        public long CurrentStep
        {
            get { return Interlocked.Read(ref this.currentStep); }
            set
            {
                Interlocked.Exchange(ref this.currentStep, value); 
                this.reportOnChangeProgress?.Report(this);
            }
        }

        public void AddToCurrentStep(long aNumStepsToAdd = 1)
        {
            Interlocked.Add(ref this.currentStep, aNumStepsToAdd);

            // This unlocked check is only a fast path; the recheck under the lock ensures just one
            // caller sets the flag.
            if (this.callingReport)
            {
                //avoid recursive calls
                return;
            }

            lock (this.aLockObject)
            {
                if (this.callingReport)
                {
                    return;
                }
                this.callingReport = true;
            }

            try
            {
                this.reportOnChangeProgress?.Report(this);
            }
            finally
            {
                // Clearing in finally keeps a throwing listener from blocking all later reports.
                lock (this.aLockObject)
                {
                    this.callingReport = false;
                }
            }
        }

        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                // Assigning the same text raises no report.
                if (this.text != value)
                {
                    this.text = value;
                    this.reportOnChangeProgress?.Report(this);
                }
            }
        }
    }
}
