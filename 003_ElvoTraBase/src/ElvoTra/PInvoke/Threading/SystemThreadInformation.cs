/*
 * Gives the calling thread's operating-system id, not its managed thread id.
 */
using System;
using System.Runtime.InteropServices;

namespace ElvoTra.PInvoke.Threading
{
    public static class SystemThreadInformation
    {
        [DllImport("kernel32.dll")]
        public static extern UInt32 GetCurrentThreadId();
    }
}
