/*
 * Serializable description of one device instance: its name, metadata address, enable,
 * configuration and start flags, and a string dictionary of extra info, with shared keys for
 * common entries. WithAdditionalInfo returns a changed copy and leaves the instance itself
 * untouched. Equals and GetHashCode base identity on the name, the address and the enabled flag
 * only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.InstrumentationService.Contracts
{
    [Serializable]
    public class DeviceInstanceDescription
    {
        public string DeviceName = "";
        public string MetadataAddress = "";
        public bool DeviceEnabled = false;
        public bool IsConfigured = false;
        public bool ServiceStarted = false;

        public Dictionary<string, string> AdditionalInfoList = new Dictionary<string, string>();

        public static readonly string Key_WorkingState = "Working State";
        public static readonly string Key_ErrorState = "Error State";
        public static readonly string Key_Serialnumber = "Serial Number";

        public DeviceInstanceDescription WithAdditionalInfo(IEnumerable<KeyValuePair<string, string>> additionalInfo)
        {
            var newDescription = new DeviceInstanceDescription();
            newDescription.DeviceName = DeviceName;
            newDescription.MetadataAddress = MetadataAddress;
            newDescription.DeviceEnabled = DeviceEnabled;
            newDescription.IsConfigured = IsConfigured;
            newDescription.ServiceStarted = ServiceStarted;
            // The dictionary is copied, so adding entries to the new description leaves this one's
            // dictionary unchanged; incoming keys overwrite existing ones, and a later duplicate
            // key in additionalInfo wins.
            newDescription.AdditionalInfoList = new Dictionary<string, string>(AdditionalInfoList);
            additionalInfo.ToList().ForEach(kvp => newDescription.AdditionalInfoList[kvp.Key] = kvp.Value);

            return newDescription;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DeviceInstanceDescription))
                return false;
            var param = (DeviceInstanceDescription)obj;
            if (!DeviceName.Equals(param.DeviceName))
                return false;
            if (!MetadataAddress.Equals(param.MetadataAddress, StringComparison.InvariantCultureIgnoreCase))
                return false;
            if (DeviceEnabled != param.DeviceEnabled)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = DeviceName == null ? 0 : DeviceName.GetHashCode();
                // The address is hashed with the same case-insensitive comparer Equals uses, so
                // equal objects hash alike; unchecked lets the multiply-by-31 chain wrap on
                // overflow.
                hash = hash * 31 + (MetadataAddress == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(MetadataAddress));
                hash = hash * 31 + DeviceEnabled.GetHashCode();
                return hash;
            }
        }

    }

}
