/*
 * Gives names to Win32 error codes so that results of native calls, especially service-control
 * ones, can be compared and printed as an enum instead of raw numbers.
 */
using System;

namespace ElvoTra.PInvoke.WinError
{
    /*
    biggerSnippet HtmlDOMInfo_ERROR_CODE
    color DarkRed
    bgcolor OldLace
    spacebefore 10
    spaceafter 15
    padding 5
    border 2px solid gray
    borderleft LightSalmon 5px
    */
    public enum ERROR_CODE : UInt32
    {
        /// <summary>
        /// ERROR_SUCCESS and NO_ERROR share the value 0, so turning a zero result into text may
        /// yield either name; compare values, not names.
        /// </summary>
        ERROR_SUCCESS = 0,
        NO_ERROR = 0,
        ERROR_INVALID_FUNCTION = 1,
        ERROR_FILE_NOT_FOUND = 2,
        ERROR_PATH_NOT_FOUND = 3,
        ERROR_TOO_MANY_OPEN_FILES = 4,
        ERROR_ACCESS_DENIED = 5,
        ERROR_INVALID_HANDLE = 6,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_INVALID_LEVEL = 124,
        ERROR_MORE_DATA = 234,
        ERROR_NO_MORE_ITEMS = 259,
        /// <summary>
        /// Codes from 1053 upward report service-control failures; for example, 1053 means a
        /// service did not answer a start or control request in time.
        /// </summary>
        ERROR_SERVICE_REQUEST_TIMEOUT = 1053,
        ERROR_SERVICE_NO_THREAD = 1054,
        ERROR_SERVICE_DATABASE_LOCKED = 1055,
        ERROR_SERVICE_ALREADY_RUNNING = 1056,
        ERROR_INVALID_SERVICE_ACCOUNT = 1057,
        ERROR_SERVICE_DISABLED = 1058,
        ERROR_SERVICE_SPECIFIC_ERROR = 1066,
        ERROR_PROCESS_ABORTED = 1067,
        ERROR_SERVICE_DEPENDENCY_FAIL = 1068,
        ERROR_SERVICE_LOGON_FAILED = 1069,
        ERROR_SERVICE_START_HANG = 1070,
        ERROR_INVALID_SERVICE_LOCK = 1071,
        ERROR_SERVICE_MARKED_FOR_DELETE = 1072,
        ERROR_SERVICE_EXISTS = 1073,
        ERROR_ALREADY_RUNNING_LKG = 1074,
        ERROR_SERVICE_DEPENDENCY_DELETED = 1075,
        ERROR_BOOT_ALREADY_ACCEPTED = 1076,
        ERROR_SERVICE_NEVER_STARTED = 1077,
        ERROR_SHUTDOWN_IN_PROGRESS = 1115,
        ERROR_INVALID_USER_BUFFER = 1784
    }
}
