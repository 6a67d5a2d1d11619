/*
 * After each search, narrows the base chooser's found services to those whose State is Online.
 * Choices, the listed services and the default first pick then all see only online services.
 */
using System.Collections.Generic;

namespace ElvoTra.InstrumentationService.Contracts
{
    public class ManualOrFirstOnlineOnlyAddressChooser : ManualOrFirstAvailableAddressChooser
    {
        public ManualOrFirstOnlineOnlyAddressChooser(IWITecInstrumentationServerFinder SvcFinder) : base(SvcFinder)
        {
        }

        public override void AddServiceTypes(List<string> ServiceTypes)
        {
            base.AddServiceTypes(ServiceTypes);
            var OnlineAvailableServices = new List<HardwareServiceInfo>();
            AvailableServices.ForEach((HardwareServiceInfo HWSI) =>
            {
                if (HWSI.State == HardwareConnectionState.Online)
                {
                    OnlineAvailableServices.Add(HWSI);
                }
            });
            // The base SetServiceType calls the virtual AddServiceTypes, so this filter also
            // applies after a single type is set.
            AvailableServices = OnlineAvailableServices;
        }
    }
}
