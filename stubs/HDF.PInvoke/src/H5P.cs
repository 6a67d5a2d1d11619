// Stand-in for HDF.PInvoke's H5P (property lists) over Debian's libhdf5; the class ids are
// the library's globals.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public class H5P
    {
        protected H5P() { }

        public const long DEFAULT = 0;

        public static readonly long DATASET_ACCESS = Constants.ReadGlobalId("H5P_CLS_DATASET_ACCESS_ID_g");
        public static readonly long DATASET_CREATE = Constants.ReadGlobalId("H5P_CLS_DATASET_CREATE_ID_g");
        public static readonly long FILE_CREATE = Constants.ReadGlobalId("H5P_CLS_FILE_CREATE_ID_g");
        public static readonly long LINK_CREATE = Constants.ReadGlobalId("H5P_CLS_LINK_CREATE_ID_g");

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pclose")]
        public static extern int close(long plist_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pcreate")]
        public static extern long create(long cls_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pset_chunk")]
        public static extern int set_chunk(long plist_id, int ndims, ulong[] dim);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pset_chunk_cache")]
        public static extern int set_chunk_cache(long dapl_id, IntPtr rdcc_nslots, IntPtr rdcc_nbytes, double rdcc_w0);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pset_file_space_strategy")]
        public static extern int set_file_space_strategy(long plist_id, H5F.fspace_strategy_t strategy, uint persist /* hbool_t */, ulong threshold);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pset_filter")]
        public static extern int set_filter(long plist_id, H5Z.filter_t filter, uint flags, IntPtr cd_nelmts, uint[] cd_values = null);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Pset_shuffle")]
        public static extern int set_shuffle(long plist_id);
    }
}
