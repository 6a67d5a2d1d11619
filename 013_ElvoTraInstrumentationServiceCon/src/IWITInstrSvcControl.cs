/*
 * Controls the service's hardware extensions and instances. Update, release and custom commands
 * are one-way, so callers get no completion signal. GetHardwareExtensionsLoadingState is
 * request-reply and reports NotLoaded, Loaded or Busy.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ServiceContract(Name = "IWITInstrSvcControl", Namespace = "ElvoTra.InstrumentationService.Contracts")]
    public interface IWITInstrSvcControl
    {
        /// <summary>
        /// Takes a WITInstrSvcControlCode, whose values start at 128.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DoCustomControlCommand(WITInstrSvcControlCode SvcControlCode);

        [OperationContract(IsOneWay = true)]
        void UpdateHardwareExtensions();

        [OperationContract(IsOneWay = true)]
        void ReleaseHardwareExtensions();

        [OperationContract(IsOneWay = true)]
        void UpdateHardwareInstances();

        [OperationContract]
        HardwareExtensionsLoadingState GetHardwareExtensionsLoadingState();
    }
}
