// Stand-in for HDF.PInvoke's H5Z (filters) over Debian's libhdf5.
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public class H5Z
    {
        protected H5Z() { }

        // LZF (32000) is a registered third-party filter id, named by NORVOLOR.HDF5's callers;
        // Debian's library doesn't hold it, so filter_avail reports it absent.
        public enum filter_t { ERROR = -1, NONE = 0, DEFLATE = 1, SHUFFLE = 2, FLETCHER32 = 3, SZIP = 4, NBIT = 5, SCALEOFFSET = 6, LZF = 32000 }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Zfilter_avail")]
        public static extern int filter_avail(filter_t id);
    }
}
