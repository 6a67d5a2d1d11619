/*
 * Adds a chain address to serial-port settings. The public constructor leaves every port field at
 * its default and only sets address 144. The factory first builds full UHTS port settings with
 * 9600 baud, 8 data bits, no parity and one stop bit, then copies them into the private
 * constructor together with the given address.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectrographService.Contracts.Configuration
{
    [ElvoTraSave("170CEDA1-D3F5-429E-96D9-E6586F8CBB95")]
    public class PCCOMPortChainSettings : PCCOMPortSettings
    {
        [ElvoTraSave("079BC22F-D5F9-4849-B354-06D644376921")]
        public SerialChainSpectrographAddress ChainAddress;

        public PCCOMPortChainSettings() : base()
        {
            ChainAddress = SerialChainSpectrographAddress.Adr144; // use Address 144 by default, because Adr145 has a silmmer and a pixelcar
        }
        private PCCOMPortChainSettings(PCCOMPortSettings portSettings, SerialChainSpectrographAddress aAddress)
            : base(portSettings.Protocol, portSettings.PortNumber, portSettings.BaudRate, portSettings.DataBits, portSettings.Parity, portSettings.StopBits)
        {
            ChainAddress = aAddress;
        }

        public static PCCOMPortChainSettings UHTSStandaloneCOMPortSettings(int aPortNumber, SerialChainSpectrographAddress aAddress)
        {
            return new PCCOMPortChainSettings(new PCCOMPortSettings(CommunicationProtocol.UHTS, aPortNumber, 9600, 8, PortParity.None, PortStopBits.One), aAddress);
        }
    }
}
