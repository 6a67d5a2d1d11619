// Stand-in for the HDF.PInvoke binding: the native library name and the reader of the
// library's global ids (H5T_NATIVE_INT32_g ...), which are valid only after H5open.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    internal static class Constants
    {
        // Debian's serial HDF5 1.10 (package libhdf5-103-1).
        public const string DLLFileName = "libhdf5_serial.so.103";

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        private static IntPtr library;

        public static long ReadGlobalId(string name)
        {
            if (library == IntPtr.Zero)
            {
                H5.open();
                library = dlopen(DLLFileName, 2 /* RTLD_NOW */);
            }
            var address = dlsym(library, name);
            if (address == IntPtr.Zero)
                throw new EntryPointNotFoundException(name);
            return Marshal.ReadInt64(address);
        }
    }
}
