/*
 * Abstract base for picking one metadata address among services found by the server finder.
 * Callers set or add service types, may list the choices and pick one by index, then call
 * ResolveMexAddress. A null finder is rejected up front, so subclasses use ServiceFinder without
 * null checks.
 */
using System;
using System.Collections.Generic;

namespace ElvoTra.InstrumentationService.Contracts
{
    /// <summary>
    /// implementations of this interface choose one IP address from available Mex-Endpoints.
    /// </summary>
    public abstract class MexAddressChooser : IMexAddressResolver
    {
        protected IWITecInstrumentationServerFinder ServiceFinder;
        public MexAddressChooser(IWITecInstrumentationServerFinder SvcFinder)
        {
            ServiceFinder = SvcFinder ?? throw new ArgumentNullException(nameof(SvcFinder));
        }

        public abstract void SetServiceType(string aServiceType);
        public abstract void AddServiceTypes(List<string> ServiceTypes);
        public abstract IEnumerable<HardwareServiceInfo> GetPossibleChoices();
        public abstract void Choose(int aChoice);
        public abstract string ResolveMexAddress();
    }
}
