// Stand-in for HDF.PInvoke's H5G (groups) over Debian's libhdf5.
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public class H5G
    {
        protected H5G() { }

        public enum storage_type_t { UNKNOWN = -1, SYMBOL_TABLE = 0, COMPACT = 1, DENSE = 2 }

        [StructLayout(LayoutKind.Sequential)]
        public struct info_t
        {
            public storage_type_t storage_type;
            public ulong nlinks;
            public long max_corder;
            [MarshalAs(UnmanagedType.U1)] public bool mounted;
        }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Gclose")]
        public static extern int close(long group_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Gcreate2")]
        public static extern long create(long loc_id, string name, long lcpl_id = H5P.DEFAULT, long gcpl_id = H5P.DEFAULT, long gapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Gcreate2")]
        public static extern long create(long loc_id, byte[] name, long lcpl_id = H5P.DEFAULT, long gcpl_id = H5P.DEFAULT, long gapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Gget_info")]
        public static extern int get_info(long loc_id, ref info_t ginfo);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Gget_info_by_name")]
        public static extern int get_info_by_name(long loc_id, byte[] name, ref info_t ginfo, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Gopen2")]
        public static extern long open(long loc_id, string name, long gapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Gopen2")]
        public static extern long open(long loc_id, byte[] name, long gapl_id = H5P.DEFAULT);
    }
}
