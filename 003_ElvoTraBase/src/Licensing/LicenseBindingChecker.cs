/*
 * Decides from a license's Binding entry whether it applies to this machine: SOFTWARE always
 * passes, MAC passes when a licensed MAC address matches a network interface, and blank or other
 * bindings fail. License values are trimmed and compared ignoring case.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.Licensing
{
    public static class LicenseBindingChecker
    {
        public static bool IsCorrectComputer(LicenseRawContent aLicenseInfo, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces)
        {
            var binding = aLicenseInfo["Binding"].Trim();
            if (string.IsNullOrWhiteSpace(binding))
            {
                return false;
            }

            if (binding.EqualsIgnoreCase("SOFTWARE"))
            {
                return true;
            }
            
            if (binding.EqualsIgnoreCase("MAC"))
            {
                return macAddressFound(aLicenseInfo, aNetworkInterfaces);
            }

            return false;
        }

        /// <summary>
        /// Checks every item whose key starts with MAC, so several addresses can be listed; blank
        /// values are skipped and the first match ends the search.
        /// </summary>
        private static bool macAddressFound(LicenseRawContent aLicenseInfo, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces)
        {
            var isFound = false;
            for (var i = 0; i < aLicenseInfo.Count; i++)
            {
                var item = aLicenseInfo.GetItem(i);
                if (item.Key.StartsWithIgnoreCase("MAC"))
                {
                    var licensedMac = item.Value.Trim();
                    if (licensedMac != "" && aNetworkInterfaces.Any(aInterface => aInterface.MacAddress.EqualsIgnoreCase(licensedMac)))
                    {
                        isFound = true;
                        break;
                    }
                }

                if (isFound)
                {
                    break;
                }
            }

            return isFound;
        }
    }
}
