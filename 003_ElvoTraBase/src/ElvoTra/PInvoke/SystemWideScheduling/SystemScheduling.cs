/*
 * Declares native entry points that read and change the system-wide timer resolution, in
 * 100-nanosecond units; both return an NTSTATUS where zero means success.
 */
using System;
using System.Runtime.InteropServices;

namespace ElvoTra.PInvoke.SystemWideScheduling
{
    public static class SystemScheduling
    {
        [DllImport("ntdll.dll")]
        static public extern uint NtSetTimerResolution(
            uint RequestedResolution,
            Boolean Set,
            out uint ActualResolution);

        [DllImport("ntdll.dll")]
        static public extern uint NtQueryTimerResolution(
            out uint MinimumResolution,
            out uint MaximumResolution,
            out uint ActualResolution);

    }
}
