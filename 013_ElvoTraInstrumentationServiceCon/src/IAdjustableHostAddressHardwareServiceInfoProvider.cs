/*
 * Extends the hardware-info provider with a host address setter; SetHostAddress carries no
 * OperationContract attribute.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ElvoTra.InstrumentationService.Contracts
{
    public interface IAdjustableHostAddressHardwareServiceInfoProvider : IHardwareServiceInfoProvider
    {
        void SetHostAddress(string aAddress);
    }
}
