// Stand-in for HDF.PInvoke's H5T (datatypes) over Debian's libhdf5; the predefined types
// are the library's globals.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public class H5T
    {
        protected H5T() { }

        // H5T_VARIABLE: (size_t)-1.
        public static readonly IntPtr VARIABLE = new IntPtr(-1);

        public static readonly long C_S1 = Constants.ReadGlobalId("H5T_C_S1_g");
        public static readonly long NATIVE_DOUBLE = Constants.ReadGlobalId("H5T_NATIVE_DOUBLE_g");
        public static readonly long NATIVE_FLOAT = Constants.ReadGlobalId("H5T_NATIVE_FLOAT_g");
        public static readonly long NATIVE_HBOOL = Constants.ReadGlobalId("H5T_NATIVE_HBOOL_g");
        public static readonly long NATIVE_INT = Constants.ReadGlobalId("H5T_NATIVE_INT_g");
        public static readonly long NATIVE_INT8 = Constants.ReadGlobalId("H5T_NATIVE_INT8_g");
        public static readonly long NATIVE_INT16 = Constants.ReadGlobalId("H5T_NATIVE_INT16_g");
        public static readonly long NATIVE_INT32 = Constants.ReadGlobalId("H5T_NATIVE_INT32_g");
        public static readonly long NATIVE_INT64 = Constants.ReadGlobalId("H5T_NATIVE_INT64_g");
        public static readonly long NATIVE_SHORT = Constants.ReadGlobalId("H5T_NATIVE_SHORT_g");
        public static readonly long NATIVE_UINT8 = Constants.ReadGlobalId("H5T_NATIVE_UINT8_g");
        public static readonly long NATIVE_USHORT = Constants.ReadGlobalId("H5T_NATIVE_USHORT_g");

        public enum class_t { NO_CLASS = -1, INTEGER = 0, FLOAT = 1, TIME = 2, STRING = 3, BITFIELD = 4, OPAQUE = 5, COMPOUND = 6, REFERENCE = 7, ENUM = 8, VLEN = 9, ARRAY = 10, NCLASSES }

        public enum cset_t { ERROR = -1, ASCII = 0, UTF8 = 1 }

        public enum str_t { ERROR = -1, NULLTERM = 0, NULLPAD = 1, SPACEPAD = 2 }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tclose")]
        public static extern int close(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tcopy")]
        public static extern long copy(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tcreate")]
        public static extern long create(class_t type, IntPtr size);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tequal")]
        public static extern int equal(long type1_id, long type2_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tget_class")]
        public static extern class_t get_class(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tget_cset")]
        public static extern cset_t get_cset(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tget_size")]
        public static extern IntPtr get_size(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tget_strpad")]
        public static extern str_t get_strpad(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tis_variable_str")]
        public static extern int is_variable_str(long type_id);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tset_cset")]
        public static extern int set_cset(long type_id, cset_t cset);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Tset_strpad")]
        public static extern int set_strpad(long type_id, str_t strpad);
    }
}
