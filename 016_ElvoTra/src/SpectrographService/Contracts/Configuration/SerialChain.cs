/*
 * Value types for addressing a device on a serial chain: a chain number and a byte address, plus a
 * spectrograph address type derived from the byte address. Each holds one readonly number, which
 * the parameterless constructors leave at 0.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectrographService.Contracts.Configuration
{
    [ElvoTraSave("D71EC5EF-1CBE-49CA-B2FB-93A22642F9C7")]
    public class SerialChainNumber
    {
        /// <summary>
        /// Each get returns a new instance, and the class does not override Equals, so two reads
        /// are never the same reference; compare ChainNumber, not the objects.
        /// </summary>
        public static SerialChainNumber ChainNr1 { get { return new SerialChainNumber(1); } }
        public static SerialChainNumber ChainNr2 { get { return new SerialChainNumber(2); } }
        public static SerialChainNumber ChainNr3 { get { return new SerialChainNumber(3); } }

        [ElvoTraSave("43B5AEA7-9F4F-4573-B81D-361C5372DD16")]
        public readonly int ChainNumber;

        public SerialChainNumber() { }
        private SerialChainNumber(int aNr)
        {
            ChainNumber = aNr;
        }
    }


    [ElvoTraSave("7BC43C41-3864-4FCD-B72E-4A0126AD742F")]
    public class SerialChainAddress
    {
        [ElvoTraSave("3AA393D1-F0F5-4263-8815-6E918A6D6B5E")]
        public readonly byte ChainAddress;

        public SerialChainAddress() { }
        protected SerialChainAddress(byte aAddress)
        {
            ChainAddress = aAddress;
        }
    }


    [ElvoTraSave("46EF2168-2FBA-47D6-9140-2D23EF08A49C")]
    public class SerialChainSpectrographAddress : SerialChainAddress
    {
        /// <summary>
        /// Like the chain numbers, each read builds a new object; any other byte can be passed to
        /// the public constructor.
        /// </summary>
        public static SerialChainSpectrographAddress Adr144 { get { return new SerialChainSpectrographAddress(144); } }
        public static SerialChainSpectrographAddress Adr145 { get { return new SerialChainSpectrographAddress(145); } }
        public static SerialChainSpectrographAddress Adr146 { get { return new SerialChainSpectrographAddress(146); } }

        public SerialChainSpectrographAddress() : base() { }
        public SerialChainSpectrographAddress(byte aAddress) : base(aAddress) {}
    }
}
