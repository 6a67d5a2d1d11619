/*
 * Base type for all hardware communication settings; it holds only the readonly Protocol. Derived
 * types set Protocol through the protected constructor, and the public constructor leaves it at
 * None (0), as in the shared None instance.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectrographService.Contracts.Configuration
{
    [ElvoTraSave("A2C23AB7-FD64-4EE8-A317-40DD28C450F5")]
    public class HardwareCommunicationSettingsBase
    {
        public static readonly HardwareCommunicationSettingsBase None = new HardwareCommunicationSettingsBase();

        [ElvoTraSave("AD470057-F039-4D79-A78D-2216A1AB6CA3")]
        public enum CommunicationProtocol
        {
            [ElvoTraSave("C418EFE6-8F81-4D55-8AF9-3CE1C5F90D6E")]
            None = 0,
            [ElvoTraSave("FEDAFA76-57C3-4BE2-BE39-498C8442CC07")]
            UHTS = 1,
            [ElvoTraSave("8B8105DF-BFF3-4F99-9A34-E4343AD7D24C")]
            Acton = 2,

            [ElvoTraSave("C1B10CB7-9B6F-417A-ADC1-5BEDF9F6D626")]
            UHTSDummy = 100
        }

        /// <summary>
        /// StaticServiceStrings switches on this value to choose which derived settings class to
        /// cast to.
        /// </summary>
        [ElvoTraSave("D353F1DA-FE46-4B84-BBA3-B047D382DCB3")]
        public readonly CommunicationProtocol Protocol;

        public HardwareCommunicationSettingsBase()
        {
        }
        protected HardwareCommunicationSettingsBase(CommunicationProtocol aProtocol)
        {
            Protocol = aProtocol;
        }
    }
}
