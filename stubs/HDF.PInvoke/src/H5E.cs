// Stand-in for HDF.PInvoke's H5E (error stacks) over Debian's libhdf5.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public class H5E
    {
        protected H5E() { }

        public const long DEFAULT = 0;

        public enum direction_t { H5E_WALK_UPWARD = 0, H5E_WALK_DOWNWARD = 1 }

        // H5E_error2_t. The strings stay the library's: read, never freed or written back.
        [StructLayout(LayoutKind.Sequential)]
        public struct error_t
        {
            public long cls_id;
            public long maj_num;
            public long min_num;
            public uint line;
            private IntPtr func_name_ptr;
            private IntPtr file_name_ptr;
            private IntPtr desc_ptr;

            public string func_name => Marshal.PtrToStringAnsi(func_name_ptr);
            public string file_name => Marshal.PtrToStringAnsi(file_name_ptr);
            public string desc => Marshal.PtrToStringAnsi(desc_ptr);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int auto_t(long estack, IntPtr client_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int walk_t(uint n, ref error_t err_desc, IntPtr client_data);

        // The library keeps only the function pointer: the delegate must stay alive meanwhile.
        private static auto_t registeredAuto;

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Eset_auto2")]
        private static extern int H5Eset_auto2(long estack_id, auto_t func, IntPtr client_data);

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Eget_auto2")]
        private static extern int H5Eget_auto2(long estack_id, out IntPtr func, out IntPtr client_data);

        public static int set_auto(long estack_id, auto_t func, IntPtr client_data)
        {
            registeredAuto = func;
            return H5Eset_auto2(estack_id, func, client_data);
        }

        public static int get_auto(long estack_id, ref auto_t func, ref IntPtr client_data)
        {
            var result = H5Eget_auto2(estack_id, out IntPtr funcPtr, out client_data);
            if (funcPtr == IntPtr.Zero)
                func = null;
            else if (registeredAuto != null && funcPtr == Marshal.GetFunctionPointerForDelegate(registeredAuto))
                func = registeredAuto;
            else
                func = Marshal.GetDelegateForFunctionPointer<auto_t>(funcPtr);
            return result;
        }

        [DllImport(Constants.DLLFileName, EntryPoint = "H5Ewalk2")]
        public static extern int walk(long estack_id, direction_t direction, walk_t func, IntPtr client_data);
    }
}
