// Stand-in for HDF.PInvoke's H5S (dataspaces) over Debian's libhdf5.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public class H5S
    {
        protected H5S() { }

        public const long ALL = 0;
        public const ulong UNLIMITED = ulong.MaxValue;

        public enum class_t { NO_CLASS = -1, SCALAR = 0, SIMPLE = 1, NULL = 2 }

        public enum seloper_t { NOOP = -1, SET = 0, OR, AND, XOR, NOTB, NOTA, APPEND, PREPEND, INVALID }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Sclose")]
        public static extern int close(long space_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Screate")]
        public static extern long create(class_t type);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Screate_simple")]
        public static extern long create_simple(int rank, ulong[] dims, ulong[] maxdims = null);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Sget_select_npoints")]
        public static extern long get_select_npoints(long spaceid);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Sget_simple_extent_dims")]
        public static extern int get_simple_extent_dims(long space_id, ulong[] dims, ulong[] maxdims);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Sget_simple_extent_ndims")]
        public static extern int get_simple_extent_ndims(long space_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Sget_simple_extent_npoints")]
        public static extern long get_simple_extent_npoints(long space_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Sselect_elements")]
        public static extern int select_elements(long space_id, seloper_t op, IntPtr num_elements, ulong[] coord);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Sselect_hyperslab")]
        public static extern int select_hyperslab(long space_id, seloper_t op, ulong[] start, ulong[] stride, ulong[] count, ulong[] block);
    }
}
