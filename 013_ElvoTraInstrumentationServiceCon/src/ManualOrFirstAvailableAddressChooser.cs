using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ElvoTra.InstrumentationService.Contracts
{
    public class ManualOrFirstAvailableAddressChooser : MexAddressChooser
    {
        /// <summary>
        /// Duplicates are kept out when types are added.
        /// </summary>
        readonly List<string> ServiceTypesToFind;

        // Available Services-Member has a bit redundant behaviour with ServiceTypesToFind.
        // However: user can make a very specific and complex choice on available Services and setting
        // affected Service types is not the same as that choice. Type-finding is less specific.
        // Therefore we must keep those two lists separately.
        protected List<HardwareServiceInfo> AvailableServices;


        /// <summary>
        /// Null means no explicit choice, so the first available service is used.
        /// </summary>
        int? ServiceChoice;

        public ManualOrFirstAvailableAddressChooser(IWITecInstrumentationServerFinder SvcFinder) : base(SvcFinder)
        {
            ServiceChoice = null;
            ServiceTypesToFind = new List<string>();
            AvailableServices = new List<HardwareServiceInfo>();
        }
        public override void SetServiceType(string aServiceType)
        {
            // The type list is cleared here. AddServiceTypes then resets the choice and services
            // itself before querying again.
            ServiceChoice = null;
            AvailableServices.Clear();
            ServiceTypesToFind.Clear();
            AddServiceTypes(new List<string>() { aServiceType });
        }

        /// <summary>
        /// Merges the new types and queries the finder again for every type, old and new. The
        /// choice is dropped because indices may shift. With 3 services found and Choose(2), adding
        /// a type brings resolution back to the first service.
        /// </summary>
        public override void AddServiceTypes(List<string> ServiceTypes)
        {
            foreach (var st in ServiceTypes)
            {
                if (!ServiceTypesToFind.Contains(st))
                    ServiceTypesToFind.Add(st);
            }
            ServiceChoice = null;
            AvailableServices.Clear();
            foreach (var serviceType in ServiceTypesToFind)
            {
                // Services are not de-duplicated, so one found under two types is listed twice.
                foreach (var item in ServiceFinder.FindService("*", serviceType))
                {
                    AvailableServices.Add(item);
                }
            }
        }

        public int Choices
        {
            // Counts the current list, which subclasses may replace with a filtered one.
            get { return AvailableServices.Count(); }
        }


        /// <summary>
        /// returns the names of the services that could be connected to, not the unqualified Mex-Addresses.
        /// </summary>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public override IEnumerable<HardwareServiceInfo> GetPossibleChoices()
        {
            return AvailableServices;
        }

        public override void Choose(int aChoice)
        {
            // Valid range is 0 to Count-1. Every query clears ServiceChoice, so a stored index
            // always fits the current list.
            if (aChoice < 0 || aChoice >= AvailableServices.Count)
                throw new ArgumentOutOfRangeException();
            ServiceChoice = aChoice;
        }

        public override string ResolveMexAddress()
        {
            // With no services found, the result is an empty string, not an exception.
            if (AvailableServices.Count() == 0)
            {
                return string.Empty;
            }
            if (ServiceChoice == null) // choose first service
                return AvailableServices.First().MetadataAddress;
            else  // return choice
                return AvailableServices[ServiceChoice.Value].MetadataAddress;
        }
    }
}
