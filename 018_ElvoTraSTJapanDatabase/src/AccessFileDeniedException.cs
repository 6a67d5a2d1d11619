using System;

namespace ElvoTra.STJapanDatabase
{
    /// <summary>
    /// Thrown when an access file in the library folder is revoked.
    /// </summary>
    public class AccessFileDeniedException : Exception
    {
        public AccessFileDeniedException(string aAccessFileName, string aReason)
            : base($"Access file \"{aAccessFileName}\" is denied: {aReason}")
        {
            AccessFileName = aAccessFileName;
            Reason = aReason;
        }

        public string AccessFileName { get; }
        public string Reason { get; }
    }
}
