// Stand-in for HDF.PInvoke's H5 class over Debian's libhdf5 (H5open, H5close, H5free_memory).
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public class H5
    {
        protected H5() { }

        public enum index_t { UNKNOWN = -1, NAME = 0, CRT_ORDER = 1, N = 2 }

        public enum iter_order_t { UNKNOWN = -1, INC = 0, DEC = 1, NATIVE = 2, N = 3 }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5open")]
        public static extern int open();

        [DllImport(Constants.DLLFileName, EntryPoint = "H5close")]
        public static extern int close();

        [DllImport(Constants.DLLFileName, EntryPoint = "H5free_memory")]
        public static extern int free_memory(IntPtr buf);
    }
}
