// Stand-in for HDF.PInvoke's H5L (links) over Debian's libhdf5.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace HDF.PInvoke
{
    public class H5L
    {
        protected H5L() { }

        public enum type_t { ERROR = -1, HARD = 0, SOFT = 1, EXTERNAL = 64, MAX = 255 }

        // H5L_info_t of 1.10: the union u (address or val_size) is one 8-byte field.
        [StructLayout(LayoutKind.Sequential)]
        public struct info_t
        {
            public type_t type;
            [MarshalAs(UnmanagedType.U1)] public bool corder_valid;
            public long corder;
            public H5T.cset_t cset;
            public ulong u;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int iterate_t(long group, IntPtr name, ref info_t info, IntPtr op_data);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Ldelete")]
        public static extern int delete(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Ldelete")]
        public static extern int delete(long loc_id, byte[] name, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Lexists")]
        public static extern int exists(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Lexists")]
        public static extern int exists(long loc_id, byte[] name, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Lget_name_by_idx")]
        public static extern IntPtr get_name_by_idx(long loc_id, string group_name, H5.index_t idx_type, H5.iter_order_t order, ulong n, StringBuilder name, IntPtr size, long lapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Literate")]
        public static extern int iterate(long grp_id, H5.index_t idx_type, H5.iter_order_t order, ref ulong idx, iterate_t op, IntPtr op_data);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Lmove")]
        public static extern int move(long src_loc, string src_name, long dst_loc, string dst_name, long lcpl_id = H5P.DEFAULT, long lapl_id = H5P.DEFAULT);
    }
}
