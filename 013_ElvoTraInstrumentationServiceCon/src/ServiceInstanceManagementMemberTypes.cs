/*
 * Data contracts describing hardware found for a service class. The base carries the class
 * description, and NotAvailableHardwareInfo adds only its own type. The camera and spectrograph
 * variants add a unique hardware name, and the camera also carries a detected hardware type
 * number. All fields are readonly and set only in constructors.
 */
using System.Runtime.Serialization;

namespace ElvoTra.InstrumentationService.Contracts
{
    #region AvailableHardwareInfo
    [System.Serializable()]
    [DataContract]
    public class AvailableHardwareInfo
    {
        [DataMember]
        public readonly string ServiceClassDescription;
        public AvailableHardwareInfo(string aServiceClassDescription)
        {
            ServiceClassDescription = aServiceClassDescription;
        }
    }

    [System.Serializable()]
    [DataContract]
    public class NotAvailableHardwareInfo : AvailableHardwareInfo
    {
        public NotAvailableHardwareInfo(string aServiceClassDescription) : base(aServiceClassDescription)
        {
        }
    }
    [System.Serializable()]
    [DataContract]
    public class AvailableSpecCameraInfo : AvailableHardwareInfo
    {
        [DataMember]
        public readonly string UniqueHardwareName;
        [DataMember]
        public readonly int DetectedHardwareType;
        public AvailableSpecCameraInfo(string aServiceClassDescription, string aUniqueCameraName, int aHardwareType) : base(aServiceClassDescription)
        {
            UniqueHardwareName = aUniqueCameraName;
            DetectedHardwareType = aHardwareType;
        }
    }
    [System.Serializable()]
    [DataContract]
    public class AvailableSpectrographInfo : AvailableHardwareInfo
    {
        [DataMember]
        public readonly string UniqueHardwareName;
        public AvailableSpectrographInfo(string aServiceClassDescription, string aUniqueSpectrographName) : base(aServiceClassDescription)
        {
            UniqueHardwareName = aUniqueSpectrographName;
        }
    }
    #endregion
}
