// Stand-in for HDF.PInvoke's H5D (datasets) over Debian's libhdf5.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public class H5D
    {
        protected H5D() { }

        // H5D_CHUNK_CACHE_NSLOTS_DEFAULT: (size_t)-1, "take the file access list's value".
        public static readonly IntPtr CACHE_NSLOTS_DEFAULT = new IntPtr(-1);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dclose")]
        public static extern int close(long dset_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dcreate2")]
        public static extern long create(long loc_id, string name, long type_id, long space_id, long lcpl_id = H5P.DEFAULT, long dcpl_id = H5P.DEFAULT, long dapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dcreate2")]
        public static extern long create(long loc_id, byte[] name, long type_id, long space_id, long lcpl_id = H5P.DEFAULT, long dcpl_id = H5P.DEFAULT, long dapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dget_space")]
        public static extern long get_space(long dset_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dget_type")]
        public static extern long get_type(long dset_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dopen2")]
        public static extern long open(long loc_id, string name, long dapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dopen2")]
        public static extern long open(long loc_id, byte[] name, long dapl_id = H5P.DEFAULT);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dread")]
        public static extern int read(long dset_id, long mem_type_id, long mem_space_id, long file_space_id, long plist_id, IntPtr buf);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Dwrite")]
        public static extern int write(long dset_id, long mem_type_id, long mem_space_id, long file_space_id, long plist_id, IntPtr buf);
    }
}
