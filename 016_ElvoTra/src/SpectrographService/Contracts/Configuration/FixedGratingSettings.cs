/*
 * Holds the settings for a spectrograph with a fixed grating: a text identifier and a grating
 * type, both in readonly fields with ElvoTraSave tags. Both constructors chain to the
 * parameterless base constructor, so Protocol stays at its default, CommunicationProtocol.None.
 */
using System;
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectrographService.Contracts.Configuration
{
    [ElvoTraSave("F3E11D0D-87EB-4DB3-8765-926F27CEEEB1", Version = SaveVersion.V2)]
    public class FixedGratingSettings : HardwareCommunicationSettingsBase
    {
        [ElvoTraSave("5CC35C3E-D759-460C-A8E9-20FF10121576")]
        public readonly string Identifier;
        /// <summary>
        /// Tagged FirstVersion V2, the same value as the class's save Version.
        /// </summary>
        [ElvoTraSave("529827EA-14C5-4016-A897-B9B23874322A", FirstVersion = SaveVersion.V2)]
        public readonly string FixedGratingType;

        public FixedGratingSettings() : base()
        {
            Identifier = "";
            FixedGratingType = "";
        }

        public FixedGratingSettings(string aIdentifier, string aFixedGratingType) : base()
        {
            Identifier = aIdentifier;
            FixedGratingType = aFixedGratingType;
        }
    }

    /// <summary>
    /// Save versions for the Version and FirstVersion of an ElvoTraSave attribute.
    /// </summary>
    public static class SaveVersion
    {
        public const uint V2 = 2;
    }
}
