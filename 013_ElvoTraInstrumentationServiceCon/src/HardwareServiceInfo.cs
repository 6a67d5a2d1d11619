using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElvoTra.InstrumentationService.Contracts
{
    [DataContract]
    public class HardwareServiceInfo
    {
        /// <summary>
        /// The type name of the Hardware service is always the Interface name without the leading "I" of the hardware service or any
        /// additional qualifiers.
        /// Example: IWITecPiezoDeviceInstrumentationService => PiezoDevice
        /// This is used for GUI visualization
        /// </summary>
        [DataMember]
        public string Typename;

        [DataMember]
        public string ServiceName;
        [DataMember]
        public string ServiceDescription;
        [DataMember]
        public string MetadataAddress;

        /// <summary>
        /// Is only filled on a service of type DaughtersDispatcherService
        /// </summary>
        [DataMember]
        public HardwareConnectionState State;
        [DataMember]
        public DateTime LastStateChange;
        [DataMember]
        public List<string> StateChangeHistory;


        /// <summary>
        /// Is only filled on a service of type DaughtersDispatcherService
        /// </summary>
        [DataMember]
        public List<HardwareServiceInfo> HostedServices;

        /// <summary>
        /// These defaults apply only to locally built instances. DataContractSerializer does not
        /// run constructors, so received instances may carry null lists or strings the sender left
        /// unset.
        /// </summary>
        public HardwareServiceInfo()
        {
            Typename = string.Empty;
            ServiceName = string.Empty;
            ServiceDescription = string.Empty;
            MetadataAddress = string.Empty;

            // MinValue together with Offline marks an instance whose state has not been set.
            State = HardwareConnectionState.Offline;
            LastStateChange = DateTime.MinValue;
            StateChangeHistory = new List<string>();
            HostedServices = new List<HardwareServiceInfo>();
        }
    }
}
