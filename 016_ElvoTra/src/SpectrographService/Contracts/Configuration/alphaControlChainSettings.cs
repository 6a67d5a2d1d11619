/*
 * Settings for a spectrograph reached through a controller chain: a chain number and a chain
 * address, on top of the base Protocol. The parameterless constructor picks chain 3 and address
 * 144 but leaves Protocol at None. The private constructor, which the factory uses, sets Protocol
 * to UHTS.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectrographService.Contracts.Configuration
{
    [ElvoTraSave("5336DCE0-6438-4021-B17B-21F64D46E497")]
    public class alphaControlChainSettings : HardwareCommunicationSettingsBase
    {
        [ElvoTraSave("436FC09B-BE45-4072-A1CA-9F0DBE16D076")]
        public readonly SerialChainNumber ControllerChain;
        [ElvoTraSave("BCD76BA3-3FAF-402C-9D74-52A1204EE805")]
        public readonly SerialChainSpectrographAddress ChainAddress;

        public alphaControlChainSettings() : base()
        {
            ControllerChain = SerialChainNumber.ChainNr3; // use Chain Nr3 by default, because Chain1 has a PixelCar
            ChainAddress = SerialChainSpectrographAddress.Adr144;
        }
        private alphaControlChainSettings(SerialChainNumber aChainNr, SerialChainSpectrographAddress aAddress):
            base(HardwareCommunicationSettingsBase.CommunicationProtocol.UHTS)
        {
            ControllerChain = aChainNr;
            ChainAddress = aAddress;
        }


        /// <summary>
        /// Always uses chain 3; only the address varies.
        /// </summary>
        public static alphaControlChainSettings Chain3Spectrograph(SerialChainSpectrographAddress aAddress)
        {
            return new alphaControlChainSettings(SerialChainNumber.ChainNr3, aAddress);
        }
    }
}
