/*
 * Builds a plain-text report of this machine's environment, disk drives, IPv4 network adapters and
 * a fixed list of WMI classes, writes it to a temporary file and returns that file's name. The
 * general section comes first, followed by one section per WMI class, and each section is framed
 * by its caption between lines of equals signs. Progress text goes to the given IProgress before
 * drive enumeration and during each WMI query. Enumeration failures are shown as error dialogs on
 * the application's UI dispatcher, and the report continues with whatever was gathered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;

namespace MiviDex {
    class SystemInfoHelper {

        public static string CreateTempComputerInfosFileAndGetFileName(IProgress<string> aProgressText) {
            var res = getSystemInformation("System Information", aProgressText) + "\n\n";
            res += addWMIInfos(aProgressText);
            // Every section is built with bare \n, so converting once at the end gives the written
            // file Windows line endings.
            res = res.Replace("\n", "\r\n");
            var fileName = ElvoTra.Base.FileHelper.GetElvoTraTempFileName(".tmp");
            File.WriteAllText(fileName, res);
            return fileName;
        }

        #region System Information

        /// <summary>
        /// Builds the general section from lines shaped as caption - group - label - value. The
        /// drive loop and the network loop each have their own try block, so a failure in one still
        /// lets the other and the closing network-drive count run.
        /// </summary>
        private static string getSystemInformation(string aCaption, IProgress<string> aProgress) {
            var res = "=============================================\n" + aCaption + "\n=============================================\n\n";
            string start = aCaption + " - General Info - ";
            res += start + "Operation System - " + Environment.OSVersion + "\n";
            if (Environment.Is64BitOperatingSystem)
                res += start + "Bits: 64 Bit Operating System\n";
            else
                res += start + "Bits: 32 Bit Operating System\n";
            res += start + "System Directory - " + Environment.SystemDirectory + "\n";
            res += start + "Processor Count - " + Environment.ProcessorCount + "\n";
            res += start + "User Domain Name - " + Environment.UserDomainName + "\n";
            res += start + "User Name - " + Environment.UserName + "\n";
            res += start + "System Page Size - " + Environment.SystemPageSize + "\n";
            res += start + "CLR Version - " + Environment.Version + "\n";
            start = aCaption + " - ";
            res += "\n";
            int countOfNetDrives = 0;
            aProgress.Report("Enumerating disk drives ...");
            {   // DriveInfo
                // Starts at -1 so the first drive is numbered 0. The counter advances before the
                // network check, so skipped network drives still use up a number: for C, a network
                // drive and D, the output shows Logical Drive 0 and Logical Drive 2.
                int counter = -1;
                try {
                    foreach (DriveInfo drive in DriveInfo.GetDrives()) {
                        counter++;
                        var start2 = start + "Logical Drive " + counter + " - ";
                        // Per-drive try: properties such as VolumeLabel or TotalSize throw on a
                        // drive that is not ready, such as an empty optical drive, so the error
                        // text is recorded for that drive and the loop moves on.
                        try {
                            // Network drives are only counted, not detailed; the total appears in
                            // the closing General Info line.
                            if (drive.DriveType == DriveType.Network) {
                                countOfNetDrives++;
                                continue;
                            }
                            res += start2 + "Name - " + drive.Name + "\n";
                            res += start2 + "Drive Type - " + drive.DriveType.ToString() + "\n";
                            res += start2 + "Volume Label - " + drive.VolumeLabel + "\n";
                            res += start2 + "Drive Format - " + drive.DriveFormat + "\n";
                            res += start2 + "Total Size - " + drive.TotalSize + "\n";
                            res += start2 + "Available Free Space - " + drive.AvailableFreeSpace + "\n";
                        } catch (Exception e2) {
                            res += start2 + "Error: " + e2.Message;
                        }
                        res += "\n";
                    }
                } catch (Exception e) {
                    // Only a failure of GetDrives itself, or one outside the per-drive try,
                    // reaches here. Dispatcher.Invoke runs the dialog call on the UI thread and
                    // blocks this method until that call returns.
                    Application.Current.Dispatcher.Invoke(() => ElvoTra.Base.DialogHelper.ShowError("Error Enumerating Disk Drives", "ElvoTra Error", e.ToString()));
                }
            }   // DriveInfo
            {   // NetworkInterface
                try {
                    // Unlike the drive counter, this one advances only for adapters that support
                    // IPv4, so adapter numbers have no gaps.
                    int counter = 0;
                    foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces()) {
                        if (netInterface.Supports(NetworkInterfaceComponent.IPv4)) {
                            string start2 = start + "Network Adapter " + counter++ + " - ";
                            res += start2 + "Description - " + netInterface.Description + "\n";
                            res += start2 + "Name - " + netInterface.Name + "\n";
                            res += start2 + "Network Interface Type - " + netInterface.NetworkInterfaceType + "\n";
                            try {
                                res += start2 + "Physical Address / MAC - " + netInterface.GetPhysicalAddress() + "\n";
                            } catch { } // seems that this throws under strange circumstances
                            IPInterfaceProperties ipProps = netInterface.GetIPProperties();
                            // GetIPv4Properties can return null for an adapter without IPv4
                            // settings, so MTU and DHCP are written only when it does not.
                            IPv4InterfaceProperties ip4Props = ipProps.GetIPv4Properties();
                            if (ip4Props != null) {
                                res += start2 + "MTU / Jumbo Packet - " + ip4Props.Mtu + "\n";
                                res += start2 + "DHCP Enabled - " + ip4Props.IsDhcpEnabled + "\n";
                            }
                            int counter2 = 0;
                            // Lists only IPv4 unicast addresses, numbered per adapter from 0.
                            foreach (UnicastIPAddressInformation address in ipProps.UnicastAddresses) {
                                if (address.Address.AddressFamily == AddressFamily.InterNetwork) { // only IPv4
                                    res += start2 + "IP Address " + counter2++ + " - " + address.Address + "\n";
                                }
                            }
                            res += "\n";
                        }
                    }
                } catch (Exception e) {
                    Application.Current.Dispatcher.Invoke(() => ElvoTra.Base.DialogHelper.ShowError("Error Enumerating Network Interfaces", "ElvoTra Error", e.ToString()));
                }
            }   // NetworkInterface
            {   // Misc
                // Written after both loops so that countOfNetDrives holds its final total; it
                // stays 0 if GetDrives failed.
                res += start + "General Info - Number of Network Drives - " + countOfNetDrives + "\n";
            }   // Misc
            return res;
        }

        #endregion System Information


        #region WMI Device

        /// <summary>
        /// Queries the classes from getWMIList in order and concatenates their sections. A failing
        /// class is reported in a dialog and the next class is tried, except Win32_PnPSignedDriver,
        /// whose failures are skipped without a dialog.
        /// </summary>
        private static string addWMIInfos(IProgress<string> aProgressText) {
            var wmiList = getWMIList();
            var res = "";
            foreach (var wmi in wmiList) {
                try {
                    var wmiInfo = getDeviceInformation(wmi, aProgressText);
                    res += wmiInfo + "\n\n";
                } catch (Exception e) {
                    if (wmi == "Win32_PnPSignedDriver") {
                        // this can take >20 secs
                        continue;
                    }
                    Application.Current.Dispatcher.Invoke(() => ElvoTra.Base.DialogHelper.ShowError("Error getting Computer Information \"" + wmi + "\"", "ElvoTra Error", e.ToString()));
                }
            }
            return res;
        }

        /// <summary>
        /// The order here sets the order of sections in the report, so the slow
        /// Win32_PnPSignedDriver comes last.
        /// </summary>
        private static List<string> getWMIList() {
            return new List<string> {
                "Win32_BaseBoard",          // motherboard
                "Win32_Bios",
                "Win32_OperatingSystem",
                "Win32_Processor",
                "Win32_VideoController",
                "Win32_DeviceBus",
                "Win32_NetworkAdapter",
                "Win32_NetworkAdapterConfiguration",
                "Win32_PhysicalMemory",
                "Win32_Keyboard",
                "Win32_PointingDevice",
                "Win32_USBController",
                "Win32_USBControllerDevice",
                "Win32_PnPDevice",
                "Win32_PnPEntity",
                "Win32_PnPSignedDriver",    // is VERY slow! (>20 seconds)
            };
        }

        /// <summary>
        /// Dumps every instance of one WMI class as lines of the form class - Object n - property -
        /// value, with a blank line after each object.
        /// </summary>
        private static string getDeviceInformation(string aWMIClassName, IProgress<string> aProgress) {
            var res = "=============================================\n" + aWMIClassName + "\n=============================================\n\n";
            var start = aWMIClassName + " - ";
            // The same 20-second limit applies to binding the class and to enumerating its
            // instances.
            var timeOut = TimeSpan.FromSeconds(20);
            using (var mc = new ManagementClass(aWMIClassName, new ObjectGetOptions { Timeout = timeOut })) {
                if (mc == null)
                    throw new TimeoutException();
                using (ManagementObjectCollection moc = mc.GetInstances(new EnumerationOptions { Timeout = timeOut })) {
                    if (moc == null)
                        throw new TimeoutException();
                    // Property names come from the class definition rather than from each
                    // instance, so every object lists the same properties in the same order.
                    PropertyDataCollection props = mc.Properties;
                    aProgress.Report("Querying ManagementClass \"" + aWMIClassName + "\"");
                    int counter = 0;
                    foreach (ManagementObject mo in moc) {
                        foreach (PropertyData prop in props) {
                            try {
                                res += start + "Object " + counter + " - " + prop.Name + " - ";
                                // Any exception while reading or formatting this value is
                                // swallowed by the empty catch, and the next property follows.
                                var o = mo.Properties[prop.Name].Value;
                                if (o == null)
                                    res += "<null>";
                                else if (o is string[]) {
                                    foreach (string str in (string[])o)
                                        res += str + " ";
                                } else
                                    res += o.ToString();
                                res += "\n";
                            } catch { }
                        }
                        // Numbers objects from 0 in the order the collection returns them.
                        counter++;
                        res += "\n";
                    }
                }
            }
            return res;
        }

        #endregion WMI Device
    }

}
