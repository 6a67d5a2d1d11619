/*
 * Maps a path on a mapped network drive to its UNC form through the Windows WNetGetUniversalName
 * call in mpr.dll. The call is made twice: first to learn the needed buffer size, then to fill an
 * unmanaged buffer that is freed on every exit path. When either call fails, the input or null is
 * returned, depending on aReturnParamOnError.
 */
using System;
using System.Runtime.InteropServices;

namespace ElvoTra.Base
{
    internal static class FileHelperGetUNCPath
    {
        /// <summary>
        /// Level 1 requests a UNIVERSAL_NAME_INFO result: a pointer to the name, followed by the
        /// name's characters in the same buffer.
        /// </summary>
        const int UNIVERSAL_NAME_INFO_LEVEL = 1;
        const int ERROR_MORE_DATA = 234;
        const int NOERROR = 0;

        [DllImport("mpr.dll", EntryPoint = "WNetGetUniversalName", CharSet = CharSet.Unicode), ]
        [return: MarshalAs(UnmanagedType.U4)]
        static extern int WNetGetUniversalName(string lpLocalPath,
                                                    [MarshalAs(UnmanagedType.U4)] int dwInfoLevel,
                                                                                  IntPtr lpBuffer,
                                                    [MarshalAs(UnmanagedType.U4)] ref int lpBufferSize);

        public static string TryGetUNCPath(string aPath, bool aReturnParamOnError)
        {
            string result = null;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                int bufferSize = 0;
                // With a size of 0, a lookup that can succeed reports ERROR_MORE_DATA and writes
                // the needed byte count into bufferSize. Any other code, such as for a path that
                // is not on a network drive, ends the lookup.
                if (WNetGetUniversalName(aPath, UNIVERSAL_NAME_INFO_LEVEL, (IntPtr)IntPtr.Size, ref bufferSize) != ERROR_MORE_DATA)
                {
                    return aReturnParamOnError ? aPath : null;
                }
                buffer = Marshal.AllocCoTaskMem(bufferSize);
                if (WNetGetUniversalName(aPath, UNIVERSAL_NAME_INFO_LEVEL, buffer, ref bufferSize) != NOERROR)
                {
                    return aReturnParamOnError ? aPath : null;
                }

                // Skips the leading pointer and reads the string stored after it. The read length
                // is the remaining buffer in characters, so the text is cut at the first null below.
                result = Marshal.PtrToStringAuto(new IntPtr(buffer.ToInt64() + IntPtr.Size), (bufferSize - IntPtr.Size) / sizeof(char));
                result = result.Substring(0, result.IndexOf('\0'));
            }
            finally
            {
                // Also runs after the early returns. FreeCoTaskMem ignores IntPtr.Zero, so a
                // failed first call frees nothing.
                Marshal.FreeCoTaskMem(buffer);
            }
            return result;
        }

    }
}
