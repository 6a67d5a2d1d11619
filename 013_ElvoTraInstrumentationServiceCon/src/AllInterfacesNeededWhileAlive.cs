/*
 * Usage-query callback whose ping handler does nothing; with UseSynchronizationContext off,
 * callbacks are not marshalled to a UI or synchronization context.
 */
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ExcludeFromCodeCoverage]
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class AllInterfacesNeededWhileAlive : IQueryInterfaceUsage
    {
        public void PingOfLife(string ContractName, string ContractNamespace)
        {
        }
    }
}
