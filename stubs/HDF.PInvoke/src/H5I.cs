// Stand-in for HDF.PInvoke's H5I (identifiers) over Debian's libhdf5.
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public class H5I
    {
        protected H5I() { }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Iinc_ref")]
        public static extern int inc_ref(long obj_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Iis_valid")]
        public static extern int is_valid(long obj_id);
    }
}
