// Stand-in for HDF.PInvoke's H5A (attributes) over Debian's libhdf5.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public class H5A
    {
        protected H5A() { }

        [StructLayout(LayoutKind.Sequential)]
        public struct info_t
        {
            [MarshalAs(UnmanagedType.U1)] public bool corder_valid;
            public uint corder;
            public H5T.cset_t cset;
            public ulong data_size;
        }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aclose")]
        public static extern int close(long attr_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Acreate2")]
        public static extern long create(long loc_id, string attr_name, long type_id, long space_id, long acpl_id = H5P.DEFAULT, long aapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Acreate2")]
        public static extern long create(long loc_id, byte[] attr_name, long type_id, long space_id, long acpl_id = H5P.DEFAULT, long aapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aexists")]
        public static extern int exists(long obj_id, string attr_name);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aexists")]
        public static extern int exists(long obj_id, byte[] attr_name);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aget_info")]
        public static extern int get_info(long attr_id, ref info_t ainfo);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aget_space")]
        public static extern long get_space(long attr_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aget_type")]
        public static extern long get_type(long attr_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aopen")]
        public static extern long open(long obj_id, string attr_name, long aapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aopen")]
        public static extern long open(long obj_id, byte[] attr_name, long aapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aopen_by_name")]
        public static extern long open_by_name(long loc_id, string obj_name, string attr_name, long aapl_id = H5P.DEFAULT, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Aread")]
        public static extern int read(long attr_id, long type_id, IntPtr buf);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Awrite")]
        public static extern int write(long attr_id, long type_id, IntPtr buf);
    }
}
