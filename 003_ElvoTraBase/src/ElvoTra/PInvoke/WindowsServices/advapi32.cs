/*
 * Mirrors the Service Control Manager's native types: access masks, enumeration and query levels,
 * service state, type and start values, the process status record, and the callback shape for
 * control requests. Flag enums combine bitwise, while the state, start-type and error enums each
 * hold a single value. SERVICE_STATUS_PROCESS uses these enums as its field types, so native
 * status arrives already typed.
 */
using System;
using System.Runtime.InteropServices;

namespace ElvoTra.PInvoke.WindowsServices
{
    /// <summary>
    /// Matches the native extended control handler; keep a reference to any instance handed to
    /// native code, or the garbage collector can free it while it is still registered.
    /// </summary>
    public delegate UInt32 HandlerEx(
        UInt32 dwControl,
        UInt32 dwEventType,
        IntPtr lpEventData,
        IntPtr lpContext
        );

    [Flags]
    public enum SCM_ACCESS_RIGHTS : UInt32
    {
        /// <summary>
        /// 0x000F003F is 0x000F0000 combined with 0x3F, which is the six specific rights below ORed
        /// together.
        /// </summary>
        SC_MANAGER_ALL_ACCESS = 0x000F003f,
        SC_MANAGER_CREATE_SERVICE = 0x00000002,
        SC_MANAGER_CONNECT = 0x00000001,
        SC_MANAGER_ENUMERATE_SERVICE = 0x00000004,
        SC_MANAGER_LOCK = 0x00000008,
        SC_MANAGER_MODIFY_BOOT_CONFIG = 0x00000020,
        SC_MANAGER_QUERY_LOCK_STATUS = 0x00000010,
    }

    public enum SC_ENUM_TYPE : UInt32
    {
        SC_ENUM_PROCESS_INFO = 0,
    }

    public enum SC_STATUS_TYPE:UInt32
    {
        SC_STATUS_PROCESS_INFO = 0,
    }

    [Flags]
    public enum SERVICE_QUERY_STATE : UInt32
    {
        SERVICE_ACTIVE = 0x00000001,
        SERVICE_INACTIVE = 0x00000002,
        /// <summary>
        /// Equals SERVICE_ACTIVE | SERVICE_INACTIVE, since 1 | 2 = 3.
        /// </summary>
        SERVICE_STATE_ALL = 0x00000003
    }

    public enum SERVICE_STATE : UInt32
    {
        SERVICE_STOPPED = 0x00000001,
        SERVICE_START_PENDING = 0x00000002,
        SERVICE_STOP_PENDING = 0x00000003,
        SERVICE_RUNNING = 0x00000004,
        SERVICE_CONTINUE_PENDING = 0x00000005,
        SERVICE_PAUSE_PENDING = 0x00000006,
        SERVICE_PAUSED = 0x00000007,
    }

    [Flags]
    public enum SERVICE_TYPES: Int32
    {
        SERVICE_KERNEL_DRIVER = 0x00000001,
        SERVICE_FILE_SYSTEM_DRIVER = 0x00000002,
        /// <summary>
        /// 0x0B is 0x1 | 0x2 | 0x8, so it covers both driver kinds above plus a bit that has no
        /// member here.
        /// </summary>
        SERVICE_DRIVER = 0x0000000B,
        SERVICE_WIN32_OWN_PROCESS = 0x00000010,
        SERVICE_WIN32_SHARE_PROCESS = 0x00000020,
        /// <summary>
        /// 0x30 is SERVICE_WIN32_OWN_PROCESS | SERVICE_WIN32_SHARE_PROCESS.
        /// </summary>
        SERVICE_WIN32 = 0x00000030,
        SERVICE_INTERACTIVE_PROCESS = 0x00000100,
    }

    public enum SERVICE_START_TYPE : UInt32
    {
        SERVICE_BOOT_START = 0x00000000,
        SERVICE_SYSTEM_START = 0x00000001,
        SERVICE_AUTO_START = 0x00000002,
        SERVICE_DEMAND_START = 0x00000003,
        SERVICE_DISABLED = 0x00000004,
    }

    public enum SERVICE_ERROR_BEHAVIOUR : UInt32
    {
        SERVICE_ERROR_IGNORE = 0x00000000,
        SERVICE_ERROR_NORMAL = 0x00000001,
        SERVICE_ERROR_SEVERE = 0x00000002,
        SERVICE_ERROR_CRITICAL = 0x00000003,
    }

    [Flags]
    public enum SERVICE_ACCEPT : UInt32
    {
        STOP = 0x00000001,
        PAUSE_CONTINUE = 0x00000002,
        SHUTDOWN = 0x00000004,
        PARAMCHANGE = 0x00000008,
        NETBINDCHANGE = 0x00000010,
        HARDWAREPROFILECHANGE = 0x00000020,
        POWEREVENT = 0x00000040,
        SESSIONCHANGE = 0x00000080,
        PRESHUTDOWN = 0x00000100,
    }

    // http://pinvoke.net/default.aspx/Structures/SERVICE_STATUS_PROCESS.html
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SERVICE_STATUS_PROCESS
    {
        /// <summary>
        /// Nine 4-byte fields in native order make a 36-byte record, so Pack = 1 changes no
        /// padding; reordering the fields would break marshaling.
        /// </summary>
        public SERVICE_TYPES dwServiceType;
        public SERVICE_STATE dwCurrentState;
        public SERVICE_ACCEPT dwControlsAccepted;
        public UInt32 dwWin32ExitCode;
        public UInt32 dwServiceSpecificExitCode;
        public UInt32 dwCheckPoint;
        public UInt32 dwWaitHint;
        public UInt32 dwProcessId;
        public UInt32 dwServiceFlags;
    };
}
