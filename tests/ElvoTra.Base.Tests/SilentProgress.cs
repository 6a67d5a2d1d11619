using System;
using System.Threading;

namespace ElvoTra.Base.Tests
{
    /// <summary>
    /// A progress that shows nothing, for code that reports into one (the suite's CombinedProgressVM
    /// needs a WPF application). Linked into the test projects that need it.
    /// </summary>
    internal class SilentProgress : ICombinedProgress
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        public string Caption => "";
        public IProgress<string> MainText { get; } = new Progress<string>();
        public IProgress<string> DetailText { get; } = new Progress<string>();
        public IProgress<IProgressReportPercentage> Percentage { get; } = new Progress<IProgressReportPercentage>();
        public IProgress<string> CreateCustomProgress() => new Progress<string>();
        public void Clear() { }
        public bool IsCancelable => true;
        public CancellationTokenSource GetOrCreateCTS() => cts;
        public void Dispose() => cts.Dispose();
    }
}
