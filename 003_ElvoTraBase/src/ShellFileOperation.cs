/*
 * Wraps the shell32 SHFileOperation call. The caller sets Operation, SourceFiles and DestFiles,
 * and DoOperation packs them into an SHFILEOPSTRUCT passed by reference. It then reads back both
 * the result code and the abort flag. A user abort becomes an OperationCanceledException; any
 * other nonzero result is logged as a warning and returned as false.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ElvoTra.Base
{
    /// <summary>
    /// Copy, move or delete through the Windows shell (SHFileOperation), with its progress and
    /// confirmation dialogs; deleted files go to the recycle bin.
    /// </summary>
    public class ShellFileOperation
    {
        public enum FileOperations : uint
        {
            FO_MOVE = 0x0001,
            FO_COPY = 0x0002,
            FO_DELETE = 0x0003,
            FO_RENAME = 0x0004
        }

        [Flags]
        private enum FILEOP_FLAGS : ushort
        {
            FOF_MULTIDESTFILES = 0x0001,
            FOF_NOCONFIRMMKDIR = 0x0200,
            FOF_ALLOWUNDO = 0x0040
        }

        /// <summary>
        /// Fields are marshalled in declaration order with strings as UTF-16 pointers, so their
        /// order and types must match the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public FileOperations wFunc;
            public string pFrom;
            public string pTo;
            public FILEOP_FLAGS fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        public FileOperations Operation { get; set; } = FileOperations.FO_COPY;
        public string[] SourceFiles { get; set; } = new string[0];
        public string[] DestFiles { get; set; } = new string[0];

        /// <summary>
        /// True on success; throws OperationCanceledException when the user aborts.
        /// </summary>
        public bool DoOperation()
        {
            // A delete sends no target list. FOF_MULTIDESTFILES is set only for more than one
            // destination, so the shell pairs each source with the destination at the same
            // position. With a single destination, every source goes to that one target.
            var fileOp = new SHFILEOPSTRUCT
            {
                hwnd = WindowHelper.GetActiveWindowHandle() ?? IntPtr.Zero,
                wFunc = Operation,
                pFrom = doubleNullTerminated(SourceFiles),
                pTo = Operation == FileOperations.FO_DELETE ? null : doubleNullTerminated(DestFiles),
                fFlags = FILEOP_FLAGS.FOF_ALLOWUNDO | FILEOP_FLAGS.FOF_NOCONFIRMMKDIR | (DestFiles.Length > 1 ? FILEOP_FLAGS.FOF_MULTIDESTFILES : 0),
            };
            int result = SHFileOperation(ref fileOp);
            // The abort flag is checked before the result code, so a user abort throws even when
            // the call returned zero.
            if (fileOp.fAnyOperationsAborted)
            {
                throw new OperationCanceledException("Shell file operation aborted");
            }
            // Win32Exception turns the numeric result into a system message text for the log; it
            // is only created here, not thrown.
            if (result != 0)
            {
                Logger.Log("SHFileOperation " + Operation + " failed: " + new Win32Exception(result).Message, LogLevel.Warning);
            }
            return result == 0;
        }

        /// <summary>
        /// Joins the paths with null separators and appends two nulls, so the list ends with an
        /// empty entry that marks its end. For example, {"a","b"} becomes a\0b\0\0, and an empty
        /// array gives just the two nulls.
        /// </summary>
        private static string doubleNullTerminated(string[] aFiles) => string.Join("\0", aFiles) + "\0\0";
    }
}
