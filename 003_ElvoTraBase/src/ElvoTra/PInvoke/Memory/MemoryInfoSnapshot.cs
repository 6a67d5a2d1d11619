using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ElvoTra.PInvoke.Memory.Diagnostics
{
    /// <summary>
    /// System and process memory at the moment of Create, in bytes.
    /// </summary>
    public class MemoryInfoSnapshot
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

        public long SystemTotalPhysicalMemory { get; private set; }
        public long SystemAvailablePhysicalMemory { get; private set; }
        public long SystemTotalPageFile { get; private set; }
        public long SystemAvailablePageFile { get; private set; }
        public long ProcessTotalAddressSpace { get; private set; }
        public long ProcessAvailableAddressSpace { get; private set; }
        public long ProcessWorkingSet { get; private set; }
        public long ProcessPrivateBytes { get; private set; }
        public long ManagedHeap { get; private set; }

        public static MemoryInfoSnapshot Create()
        {
            var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
            if (!GlobalMemoryStatusEx(ref status))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            using (var process = Process.GetCurrentProcess())
            {
                return new MemoryInfoSnapshot
                {
                    SystemTotalPhysicalMemory = (long)status.ullTotalPhys,
                    SystemAvailablePhysicalMemory = (long)status.ullAvailPhys,
                    SystemTotalPageFile = (long)status.ullTotalPageFile,
                    SystemAvailablePageFile = (long)status.ullAvailPageFile,
                    ProcessTotalAddressSpace = (long)status.ullTotalVirtual,
                    ProcessAvailableAddressSpace = (long)status.ullAvailVirtual,
                    ProcessWorkingSet = process.WorkingSet64,
                    ProcessPrivateBytes = process.PrivateMemorySize64,
                    ManagedHeap = GC.GetTotalMemory(false),
                };
            }
        }

        public static string LongInfoString => Create().ToString();

        public override string ToString()
        {
            return $"Physical Memory: {mb(SystemAvailablePhysicalMemory)} of {mb(SystemTotalPhysicalMemory)} available\r\n" +
                   $"Page File: {mb(SystemAvailablePageFile)} of {mb(SystemTotalPageFile)} available\r\n" +
                   $"Process Address Space: {mb(ProcessAvailableAddressSpace)} of {mb(ProcessTotalAddressSpace)} available\r\n" +
                   $"Process Working Set: {mb(ProcessWorkingSet)}\r\n" +
                   $"Process Private Bytes: {mb(ProcessPrivateBytes)}\r\n" +
                   $"Managed Heap: {mb(ManagedHeap)}\r\n";
        }

        private static string mb(long aBytes) => (aBytes / (1024 * 1024)) + " MB";
    }
}
