using System;

namespace ElvoTra.STJapanDatabase
{
    /// <summary>
    /// Thrown when an access file in the library folder belongs to a revoked dongle.
    /// </summary>
    public class AccessDongleDeniedException : Exception
    {
        public AccessDongleDeniedException(string aAccessFileName, string aDongleNumber, string aReason)
            : base($"Access file \"{aAccessFileName}\" of dongle {aDongleNumber} is denied: {aReason}")
        {
            AccessFileName = aAccessFileName;
            DongleNumber = aDongleNumber;
            Reason = aReason;
        }

        public string AccessFileName { get; }
        public string DongleNumber { get; }
        public string Reason { get; }
    }
}
