/*
 * Resolver that returns the metadata address given at construction on every call, without any
 * discovery; null or empty values are passed through as given.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ExcludeFromCodeCoverage]
    public class FixedMexAddressResolver : IMexAddressResolver
    {
        readonly string FixedMexAddress;
        public FixedMexAddressResolver(string aFixedMexAddress)
        {
            FixedMexAddress = aFixedMexAddress;
        }

        public string ResolveMexAddress()
        {
            return FixedMexAddress;
        }
    }
}
