/*
 * Two discovery interfaces returning HardwareServiceInfo lists: one finds all services, the other
 * finds the server or services matching a name and type.
 */
using System.Collections.Generic;

namespace ElvoTra.InstrumentationService.Contracts
{
    public interface IWITecInstrumentationServiceFinder
    {
        List<HardwareServiceInfo> FindAllServices();
    }

    public interface IWITecInstrumentationServerFinder
    {
        List<HardwareServiceInfo> FindServer();
        List<HardwareServiceInfo> FindService(string ServiceName, string ServiceType); 
    }
}
