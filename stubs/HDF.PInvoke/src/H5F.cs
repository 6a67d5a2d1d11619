// Stand-in for HDF.PInvoke's H5F (files) over Debian's libhdf5.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace HDF.PInvoke
{
    public class H5F
    {
        protected H5F() { }

        public const uint ACC_RDONLY = 0x0000;
        public const uint ACC_RDWR = 0x0001;
        public const uint ACC_TRUNC = 0x0002;
        public const uint ACC_EXCL = 0x0004;

        public enum scope_t { LOCAL = 0, GLOBAL = 1 }

        // FSPACE_STRATEGY_FSM_AGGR is the C name, which NORVOLOR.HDF5's callers also use.
        public enum fspace_strategy_t { FSM_AGGR = 0, PAGE = 1, AGGR = 2, NONE = 3, NTYPES = 4, FSPACE_STRATEGY_FSM_AGGR = FSM_AGGR }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Fclose")]
        public static extern int close(long file_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Fcreate")]
        public static extern long create(string filename, uint flags, long create_plist = H5P.DEFAULT, long access_plist = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Fflush")]
        public static extern int flush(long object_id, scope_t scope);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Fget_name")]
        public static extern IntPtr get_name(long obj_id, StringBuilder name, IntPtr size);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Fopen")]
        public static extern long open(string filename, uint flags, long plist = H5P.DEFAULT);
    }
}
