/*
 * Maps a WCF contract interface to the relative endpoint name a service exposes it under, and to
 * the client binding used to reach it. Both methods switch on Type.Name alone, so the namespace is
 * ignored. A new interface has to be added to Lookup, and also to GetEPBinding if it needs a
 * binding other than the default.
 */
using System;
using System.ServiceModel.Channels;

using ElvoTra.Base;
using ElvoTra.Base.WCF;


namespace ElvoTra.InstrumentationService.Contracts
{
    public static class WCFEndpointDictionary
    {
        public static string Lookup(Type interfaceType)
        {
            // The switch compares names ordinally and case-sensitively. For a generic interface,
            // Type.Name carries the arity suffix, so ISpectralCCDDataProvider<X> for any X is
            // named "ISpectralCCDDataProvider`1" and matches the backtick case below.
            switch (interfaceType.Name)
            {
                case "IWITInstrSvcControl":
                    return "Control";

                case "IWITInstrSvcConfiguration":
                    return "Configuration";

                case "IHardwareServiceInfoProvider":
                    // This is the same relative name the server finders append to a host when they
                    // read hardware service infos.
                    return "HardwareServiceInfos";

                case "IServiceInstanceManagement":
                    return "ServiceInstanceManagement";

                case "IWITInstrSvcHWChangedSubscriptionService":
                    return "HWServicesChangedEvents";

                case "IHardwareServicesChanged":
                    return "HWServicesChanged";

                case "IMetadataExchange":
                    // "mex" is the usual relative address of a WCF metadata exchange endpoint.
                    return "mex";

                case "IInterfaceManagement":
                    return "MutexInterfaceManagement";

                case "IAcquisitionControl":
                    return "AcquisitionControl";

                case "ISpectralCCDDataProvider`1":
                    return "SpectralDataProvider";

                case "ICameraInformation":
                    return "CameraInformation";

                case "ICameraSettings":
                    return "CameraSettings";

                case "IAcquisitionSettings":
                    return "AcquisitionSettings";

                case "IActonSetup":
                    return "ActonSetup";

                case "IUHTSSetup":
                    return "UHTSSetup";

                case "IMoveSpectrograph":
                    return "MoveSpectrograph";

                case "ISpectrographCalibration":
                    return "SpectrographCalibration";

                case "ISpectrographInfo":
                    return "SpectrographInfo";

                case "IHWEventsControl":
                    return "EventsControl";

                case "IHWEventsCurrentStateProvider":
                    return "EventsStateProvider";

                case "ISendSerialChainCommandAsync":
                    return "SendCommandsAsync";

                case "IGetDataChannelStatus":
                    return "GetChannelStatus";

                case "ILaserControlAsync":
                    return "LaserControl";

                case "ILaserPropertiesStoreAsync":
                    return "LaserProperties";

                case "IAxesManagement":
                    return "AxesManagement";

                case "IManualMovement":
                    return "ManualMovement";

                case "IAutonomicMovement":
                    return "AutonomicMovement";

                case "ITrueSurfaceControl":
                    return "TrueSurfaceControl";

                case "IPositionInformation":
                    return "PositionInformation";

                case "IWITecControllerSettingsAdministration":
                    return "ControllerSettingsAdministration";

                case "IWITecControllerSettings":
                    return "ControllerSettings";

                case "IConnectionSpecificAdministrativeCommands":
                    return "USBConnectorCommands";

                case "IFilteredPipeOnDemandProvider":
                    return "FilteredPipesOnDemand";

                // IWITInstrSvcConfiguration, IPiezoScannerInterface and IVideoServiceConfiguration
                // all map to "Configuration", so a result cannot be traced back to a single
                // interface.
                case "IPiezoScannerInterface":
                    return "Configuration";

                case "IFirmwareProvider":
                    return "FirmwareProvider";

                case "ILowLevelUSBDevice":
                    return "LowLevelUSBAccess";

                case "IRawDataPipes":
                    return "RawDataPipes";

                case "IConfigurableHardware":
                    return "HardwareConfiguration";

                case "IUSBEndpointProvider":
                    return "USBEndpointProvider";

                case "ILiveVideoSubscriptionService":
                    return "LiveVideoPublisher";

                case "IConfigureFalconVideoDevice":
                    return "ConfigureFalcon";

                case "IVideoServiceConfiguration":
                    return "Configuration";

                case "IImageAcquisition":
                    return "ImageAcquisition";

                case "IImagingSourceVideoCameraInformation":
                    return "VideoDevice";

                case "IConfigureImagingSourceVideoCamera":
                    return "ConfigureImagingSourceVideoCamera";

                default:
                    // An unknown name throws instead of returning null, so a missing entry
                    // surfaces at the first lookup.
                    throw new Exception(interfaceType.Name + " has no default Endpoint Name");
            }
        }

        public static Binding GetEPBinding(Type interfaceType)
        {
            switch (interfaceType.Name)
            {
                case "IFirmwareProvider":
                case "IFilteredPipeOnDemandProvider":
                case "ILowLevelUSBDevice":
                case "IRawDataPipes":
                case "IConfigurableHardware":
                case "IUSBEndpointProvider":
                    // NetNamedPipeBinding connects only processes on the same machine, so these
                    // six contracts are reachable only locally.
                    return new System.ServiceModel.NetNamedPipeBinding();

                default:
                    // All other contracts get the shared simple client binding, including those
                    // Lookup does not know, so this method never throws for an unknown name.
                    return WCFBindingsHelper.GetSimpleClientBinding();
            }
        }
    }
}
