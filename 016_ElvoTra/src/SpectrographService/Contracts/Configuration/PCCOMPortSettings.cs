/*
 * Serial-port settings for a spectrograph: port number, baud rate, data bits, parity and stop
 * bits, in readonly fields on top of the base Protocol. The full constructor is internal, so code
 * outside this assembly gets filled settings only through the factory here or through
 * PCCOMPortChainSettings, which reuses that constructor. The public constructor leaves every field
 * at zero or None.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectrographService.Contracts.Configuration
{
    [ElvoTraSave("75137B7E-5E57-417A-AC0A-3FA1D89F18E2")]
    public class PCCOMPortSettings : HardwareCommunicationSettingsBase
    {
        [ElvoTraSave("5CCB0620-57CB-47B8-BD34-14E354DF7F18")]
        public enum PortParity
        {
            [ElvoTraSave("089122EE-83CC-454D-8488-A4D76BCFB826")]
            None = 0,
            [ElvoTraSave("547ACF88-8D27-48DE-BAA0-E2ECAC305740")]
            Odd = 1,
            [ElvoTraSave("04779FDF-DC55-4629-B985-92E0AF7D5659")]
            Even = 2,
            [ElvoTraSave("7FB052AF-B08B-46C4-A63D-576F54665D78")]
            Mark = 3,
            [ElvoTraSave("88D24BF3-2181-4AB6-831B-B888449737B0")]
            Space = 4,
        }

        [ElvoTraSave("03C1D3B0-A06D-4C81-9542-2095ED05CC35")]
        public enum PortStopBits
        {
            [ElvoTraSave("2307E234-524E-41CA-AACA-963177E761D0")]
            None = 0,
            [ElvoTraSave("E3B16547-F7D0-40CD-A37C-40B5FCEBF7A4")]
            One = 1,
            [ElvoTraSave("CDB9C45F-9E1D-45CA-8338-2B85E7498D2F")]
            Two = 2,
            [ElvoTraSave("7CBFC049-20E6-49E5-98AC-7EA81D6065DE")]
            OnePointFive = 3
        }

        [ElvoTraSave("09BDDCFC-25FF-4E19-B287-A473E4C5809A")]
        public readonly int PortNumber;
        [ElvoTraSave("041891B6-AA68-436D-9D7E-0C7675E4087B")]
        public readonly int BaudRate;
        [ElvoTraSave("D1141B84-4779-47A4-A060-B3F5FA36A41B")]
        public readonly int DataBits;
        [ElvoTraSave("386EA6BA-EF75-47A7-9BFC-1AB90957F48C")]
        public readonly PortParity Parity;
        [ElvoTraSave("5C49D613-D5C2-4C9A-973A-2A55C1B55534")]
        public readonly PortStopBits StopBits;

        /// <summary>
        /// Leaves PortNumber, BaudRate and DataBits at 0, Parity and StopBits at None, and Protocol
        /// at None.
        /// </summary>
        public PCCOMPortSettings() : base()
        {
        }
        /// <summary>
        /// Copies the values as given; port number, baud rate and data bits are not range-tested
        /// here.
        /// </summary>
        internal PCCOMPortSettings(CommunicationProtocol aProtocol, int aPortNumber, int aBaudRate, int aDataBits, PortParity aParity, PortStopBits aStopBits)
            : base(aProtocol)
        {
            PortNumber = aPortNumber;
            BaudRate = aBaudRate;
            DataBits = aDataBits;
            Parity = aParity;
            StopBits = aStopBits;
        }

        /// <summary>
        /// Gives Acton protocol settings on the given port with 9600 baud, 8 data bits, no parity
        /// and one stop bit, the same line parameters that the UHTS standalone factory in
        /// PCCOMPortChainSettings uses.
        /// </summary>
        public static PCCOMPortSettings ActonCOMPortSettings(int aPortNumber)
        {
            return new PCCOMPortSettings(CommunicationProtocol.Acton, aPortNumber, 9600, 8, PortParity.None, PortStopBits.One);
        }
    }
}
