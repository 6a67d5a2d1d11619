/*
 * Lists local drive letters together with their storage technology by querying WMI, and can pick
 * out the fixed solid-state ones. GetDriveInfos walks each Win32_DiskDrive and looks up its media
 * type in MSFT_PhysicalDisk by serial number. It then follows the disk's partitions to their
 * logical disks and produces one ElvoTraDriveInfo per drive letter. Failures are contained at
 * three levels: a failed media-type lookup yields Unknown, a failing disk is logged and skipped,
 * and a failure of the whole enumeration gives an empty array. All WMI queries share one options
 * object with a one-second timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.IO;

namespace ElvoTra.Base
{
    public static class DriveInfoHelper
    {
        public static string GetDriveLettersForFixedSSDs()
        {
            ElvoTraDriveInfo[] initialInfosAsArray = GetDriveInfos();
            return GetDriveLettersForFixedSSDs(initialInfosAsArray);
        }

        /// <summary>
        /// Keeps entries whose System.IO drive type is Fixed and whose technology is SSD or SCM, in
        /// input order, and joins their letters with single spaces, for example "C: E:". The result
        /// is an empty string when nothing matches or the array is empty.
        /// </summary>
        public static string GetDriveLettersForFixedSSDs(ElvoTraDriveInfo[] aDriveInfos)
        {
            ElvoTraDriveInfo[] foundSSDs = aDriveInfos.Where(x => (x.AttachType == System.IO.DriveType.Fixed) &&
                    (x.Technology == DriveTechnology.SSD || x.Technology == DriveTechnology.SCM)).ToArray();
            return String.Join(" ", foundSSDs.Select(x => x.DriveLetter).ToArray());
        }

        public static ElvoTraDriveInfo[] GetDriveInfos()
        {
            // Any exception from the enumeration is logged at Info level and turned into an empty
            // array, so callers see no drives rather than a WMI error.
            try
            {
                return getDriveInfosInternal();
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), LogLevel.Info);
                return Array.Empty<ElvoTraDriveInfo>();
            }
        }

        /// <summary>
        /// Shared by every searcher in this class; a query that does not answer within one second
        /// throws, and the surrounding catch blocks absorb that.
        /// </summary>
        private readonly static EnumerationOptions options = new EnumerationOptions { Timeout = TimeSpan.FromSeconds(1) };

        private static ElvoTraDriveInfo[] getDriveInfosInternal()
        {
            var driveInfos = new List<ElvoTraDriveInfo>();

            // An empty scope string uses the default WMI namespace, which is where Win32_DiskDrive
            // lives.
            var diskDrives = new ManagementObjectSearcher("", "SELECT * FROM Win32_DiskDrive", options).Get();
            foreach (ManagementBaseObject diskDrive in diskDrives)
            {
                // The per-disk try means one failing disk only loses its own entries, not those
                // already collected or still to come.
                try
                {
                    var driveInfoForDiskDrive = getInfoForDiskDrive(diskDrive);
                    driveInfos.AddRange(driveInfoForDiskDrive);

                }
                catch (Exception ex)
                {
                    Logger.Log("Could not get infos for a Win32_DiskDrive: " + ex.ToString(), LogLevel.Info);
                }
            }

            return driveInfos.ToArray();
        }

        private static ElvoTraDriveInfo[] getInfoForDiskDrive(ManagementBaseObject aDiskDrive)
        {
            var driveInfos = new List<ElvoTraDriveInfo>();

            string deviceId = (string)aDiskDrive["DeviceID"];
            string serialNumber = tryGetSerialNumber(aDiskDrive);

            // A disk without a usable serial number contributes no entries at all, because the
            // serial is the only key used to find its media type.
            if (serialNumber == null)
                return driveInfos.ToArray();

            var driveTechnology = tryGetDriveTechnology(serialNumber);

            // Walks disk to partitions to logical disks through the two WMI association classes. A
            // disk with several partitions or letters yields one entry per letter, and a disk with
            // no lettered partition yields none.
            foreach (ManagementBaseObject partitionObject in new ManagementObjectSearcher("", "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='"
                + deviceId + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition", options).Get())
            {
                foreach (ManagementBaseObject logicalDrive in new ManagementObjectSearcher("", "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='"
                 + partitionObject["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition", options).Get())
                {
                    string driveLetter = (string)logicalDrive["Name"];
                    // The attach type comes from System.IO.DriveInfo for the letter, while the
                    // technology comes from WMI; the two are combined here.
                    var driveInfo = new DriveInfo(driveLetter);
                    var connectionInfo = new ElvoTraDriveInfo(driveLetter, driveTechnology, driveInfo.DriveType, deviceId, serialNumber);
                    driveInfos.Add(connectionInfo);
                }
            }
            return driveInfos.ToArray();
        }

        private static string tryGetSerialNumber(ManagementBaseObject aDiskDrive)
        {
            try
            {
                string serialNumber = (string)aDiskDrive["SerialNumber"];
                // Null or whitespace-only values count as missing; otherwise the trimmed serial is
                // what gets matched later.
                if (!String.IsNullOrWhiteSpace(serialNumber))
                    return serialNumber.Trim();
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to get serial number: " + ex.ToString(), LogLevel.Info);

            }
            return null;
        }

        private static DriveTechnology tryGetDriveTechnology(string aSerialNumber)
        {
            DriveTechnology driveTechnology = DriveTechnology.Unknown;
            try
            {
                // Backslashes are doubled before quotes are escaped, so the backslash added in
                // front of a quote is not doubled again. The serial sits inside a quoted WQL
                // string literal.
                string escapedSerialNumber = aSerialNumber.Replace("\\", "\\\\").Replace("'", "\\'");
                ObjectQuery wmiQuery = new ObjectQuery("SELECT * FROM MSFT_PhysicalDisk WHERE SerialNumber='" + escapedSerialNumber + "'");
                // MSFT_PhysicalDisk is in the Storage namespace, not the default one used for the
                // other queries.
                var scope = new ManagementScope(@"\\localhost\ROOT\Microsoft\Windows\Storage");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, wmiQuery, options);
                var searcherResult = searcher.Get();
                // An empty result is only logged; the technology then stays Unknown.
                if (searcherResult.Count == 0)
                {
                    Logger.Log("MSFT_PhysicalDisk not found for Serial \"" + aSerialNumber + "\"", LogLevel.Info);
                }

                // Only the first returned disk decides, because every path through the body ends
                // in break. A MediaType of 0 gives Undefined, 3, 4 and 5 give HDD, SSD and SCM,
                // and any other value leaves Unknown.
                foreach (ManagementObject mObject in searcherResult)
                {
                    ushort mediaType = (ushort)mObject["MediaType"];
                    if (mediaType == 0)
                        driveTechnology = DriveTechnology.Undefined;
                    if (mediaType == 3) // HDD
                    {
                        driveTechnology = DriveTechnology.HDD;
                        break;
                    }
                    if (mediaType == 4) // SSD
                    {
                        driveTechnology = DriveTechnology.SSD;
                        break;
                    }
                    if (mediaType == 5) // SCM
                    {
                        driveTechnology = DriveTechnology.SCM;
                        break;
                    }
                    break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWithCall(ex.ToString());
            }

            return driveTechnology;
        }


    }
}
