using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ElvoTra.InstrumentationService.Contracts
{
    /// <summary>
    /// Takes no input; the implementation alone determines which address is returned.
    /// </summary>
    public interface IMexAddressResolver
    {
        string ResolveMexAddress();
    }
}
