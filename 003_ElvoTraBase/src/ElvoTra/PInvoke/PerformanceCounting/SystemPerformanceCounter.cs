using System.Diagnostics;

namespace ElvoTra.PInvoke.PerformanceCounting
{
    /// <summary>
    /// The high resolution performance counter; Stopwatch reads the same counter
    /// (QueryPerformanceCounter on Windows) and works on every platform.
    /// </summary>
    public static class SystemPerformanceCounter
    {
        public static long QueryPerformanceCounter() => Stopwatch.GetTimestamp();

        /// <summary>
        /// Counts per second.
        /// </summary>
        public static long QueryPerformanceFrequency() => Stopwatch.Frequency;
    }
}
