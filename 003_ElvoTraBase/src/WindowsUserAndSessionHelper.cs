/*
 * Lists user sessions on the local machine through the Windows Terminal Services API.
 * GetLoggedInUsers has the API fill a native array of WTS_SESSION_INFO entries, then copies each
 * one out by stepping a pointer through the array. It queries each session's user name and keeps
 * the sessions whose name is not blank. Buffers returned by the native calls are released with
 * WTSFreeMemory, and a managed exception is logged as a warning, after which the entries collected
 * so far are returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ElvoTra.Base
{
    /// <summary>
    /// see
    /// https://docs.microsoft.com/en-us/windows/win32/api/wtsapi32/nf-wtsapi32-wtsquerysessioninformationa?redirectedfrom=MSDN
    /// </summary>
    public class WindowsUserAndSessionHelper
    {
        const int WTS_CURRENT_SERVER_HANDLE = 0;
        const int WTS_CURRENT_SESSION = -1;
        /// <summary>
        /// Members are numbered from 0 in declaration order, so they must follow the native
        /// enumeration, because the State field is marshalled as its integer value.
        /// </summary>
        private enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        /// <summary>
        /// The value passed to WTSQuerySessionInformation is the member's position, so the members
        /// must stay in this order. Only WTSUserName is used here.
        /// </summary>
        private enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo,
            WTSSessionInfoEx,
            WTSConfigInfo,
            WTSValidationInfo,
            WTSSessionAddressV4,
            WTSIsRemoteSession,
        }

        /// <summary>
        /// Field order and CharSet must match the native struct. Unicode marshals pWinStationName
        /// as a wide-string pointer, and Marshal.SizeOf of this layout is the stride used to walk
        /// the enumerated array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WTS_SESSION_INFO
        {
            public int SessionId;
            public string pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        };

        [DllImport("WTSApi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool WTSSendMessage(IntPtr hServer, int SessionId, String pTitle,
        int TitleLength, String pMessage, int MessageLength, int Style,
        int Timeout, out int pResponse, bool bWait);

        /// <summary>
        /// The API requires Reserved to be 0 and Version to be 1. On success, ppSessionInfo points
        /// to pCount consecutive structs that must be released with WTSFreeMemory.
        /// </summary>
        [DllImport("WTSApi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool WTSEnumerateSessions(
         IntPtr hServer,
         [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
         [MarshalAs(UnmanagedType.U4)] Int32 Version,
         out IntPtr ppSessionInfo,
         [MarshalAs(UnmanagedType.U4)] out Int32 pCount);

        [DllImport("WTSApi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern void WTSFreeMemory(IntPtr pMemory);

        /// <summary>
        /// With CharSet.Unicode, a WTSUserName query fills the buffer with a null-terminated UTF-16
        /// string allocated by the API.
        /// </summary>
        [DllImport("WTSApi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool WTSQuerySessionInformation(
            System.IntPtr hServer, int SessionId, WTS_INFO_CLASS WTSInfoClass, out IntPtr ppBuffer, out uint BytesReturned);


        /// <summary>
        /// UserNameWithoutDomain holds the name exactly as the WTSUserName query returns it; no
        /// domain is queried.
        /// </summary>
        public record UserNameAndSessionID(int SessionID, string UserNameWithoutDomain);

        public static UserNameAndSessionID[] GetLoggedInUsers()
        {
            var lSessionInfoList = new List<UserNameAndSessionID>();

            try
            {
                // IntPtr.Zero selects the local server, the same value as
                // WTS_CURRENT_SERVER_HANDLE.
                IntPtr lServerHandle = IntPtr.Zero;
                int lSessionCount;
                IntPtr lSessionInfoPtr;
                var lWTSFunctionResult = WTSEnumerateSessions(lServerHandle, 0, 1, out lSessionInfoPtr, out lSessionCount);
                // If enumeration fails, no error is raised and the method returns an empty array.
                if (lWTSFunctionResult)
                {
                    Int32 lSessionInfoSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                    var current = (IntPtr)lSessionInfoPtr;

                    for (int i = 0; i < lSessionCount; i++)
                    {
                        // Copies the struct at current into managed memory, including its string,
                        // so the data remains usable after the native array is freed.
                        WTS_SESSION_INFO lSessionInfo = (WTS_SESSION_INFO)Marshal.PtrToStructure(current, typeof(WTS_SESSION_INFO));

                        uint lBytesReturned;
                        var lBuffer = IntPtr.Zero;
                        // A failed query skips that session without stopping the listing of the
                        // others.
                        if (WTSQuerySessionInformation(IntPtr.Zero, lSessionInfo.SessionId , WTS_INFO_CLASS.WTSUserName, out lBuffer, out lBytesReturned))
                        {

                            string lUserName = Marshal.PtrToStringUni(lBuffer);

                            // Blank names are left out, so only sessions that report a user appear
                            // in the result.
                            if (string.IsNullOrWhiteSpace(lUserName) == false)
                            {
                                lSessionInfoList.Add(new UserNameAndSessionID(lSessionInfo.SessionId, lUserName));
                            }
                        }

                        // Releases the name buffer once PtrToStringUni has copied the string.
                        WTSFreeMemory(lBuffer);

                        // IntPtr addition moves to the next array element, so the stride must
                        // equal the native struct size.
                        current += lSessionInfoSize;
                    }

                    // Frees the session array only after the loop, because current points into it
                    // until the last entry is read.
                    WTSFreeMemory(lSessionInfoPtr);
                }
            }
            catch(Exception lE)
            {
                // Errors go to Logger.Log at LogLevel.Warning instead of propagating, so callers
                // receive an array, possibly partial.
                Logger.Log(lE.ToString(), LogLevel.Warning);
            }
           
            return lSessionInfoList.ToArray();
        }
    }
}
