// Stand-in for HDF.PInvoke's H5O (objects) over Debian's libhdf5.
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public class H5O
    {
        protected H5O() { }

        public enum type_t { UNKNOWN = -1, GROUP = 0, DATASET = 1, NAMED_DATATYPE = 2, NTYPES = 3 }

        // H5O_info_t of 1.10: the leading fields; hdr and meta_size are covered by Size only.
        [StructLayout(LayoutKind.Sequential, Size = 160)]
        public struct info_t
        {
            public ulong fileno;
            public ulong addr;
            public type_t type;
            public uint rc;
            public long atime;
            public long mtime;
            public long ctime;
            public long btime;
            public ulong num_attrs;
        }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Oclose")]
        public static extern int close(long object_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Oexists_by_name")]
        public static extern int exists_by_name(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Oget_info_by_name")]
        public static extern int get_info_by_name(long loc_id, string name, ref info_t oinfo, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Oopen")]
        public static extern long open(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Oopen")]
        public static extern long open(long loc_id, byte[] name, long lapl_id = H5P.DEFAULT);
    }
}
