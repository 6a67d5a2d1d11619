using System.IO;

namespace ElvoTra.Base
{
    /// <summary>
    /// One lettered drive on a physical disk, with the disk's media technology.
    /// </summary>
    public class ElvoTraDriveInfo
    {
        public ElvoTraDriveInfo(string aDriveLetter, DriveTechnology aTechnology, DriveType aAttachType, string aDeviceId, string aSerialNumber)
        {
            DriveLetter = aDriveLetter;
            Technology = aTechnology;
            AttachType = aAttachType;
            DeviceId = aDeviceId;
            SerialNumber = aSerialNumber;
        }

        public string DriveLetter { get; }
        public DriveTechnology Technology { get; }
        public DriveType AttachType { get; }
        public string DeviceId { get; }
        public string SerialNumber { get; }

        public override string ToString() => $"{DriveLetter} {Technology} {AttachType} ({DeviceId}, {SerialNumber})";
    }
}
