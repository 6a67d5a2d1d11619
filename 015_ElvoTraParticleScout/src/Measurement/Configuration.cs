/*
 * Holds the persisted measurement configuration as a tree of settings objects, each class and
 * field tagged with an ElvoTraSave identifier and a version. Configuration is the root and creates
 * its sub-objects inline, so a newly built instance never holds null for the control, spectrum or
 * CRR settings.
 */
using System;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Measurement
{
    [ElvoTraSave("0121739B-594A-4294-8158-FD7552953FA8", Version = 3)]
    public class Configuration
    {
        [ElvoTraSave("FD173B3C-6C9E-4E53-8ABD-8B900B4AE39E")]
        public SortListStrategy SortListStrategy;

        [ElvoTraSave("E3FB0891-97C4-48AD-84BC-15063DA08E59")]
        public ElvoTra.ParticleScout.ElvoTraControl.Configuration ElvoTraControlConfiguration = new ElvoTraControl.Configuration();

        /// <summary>
        /// Created inline like the other sub-settings, so code reading Configuration can use these
        /// settings without a null check.
        /// </summary>
        [ElvoTraSave("23854724-6A12-4D0F-89AF-C09E6E0FF36E", FirstVersion = 2)]
        public SpectrumMeasurementSettings
            SpectrumMeasurementSettings = new SpectrumMeasurementSettings();

        [ElvoTraSave("16FF1FC8-159D-472E-A567-2BE795779741", FirstVersion = 3)]
        public CRRConfiguration CRRConfiguration = new CRRConfiguration();
    }

	[ElvoTraSave("CBF84892-ABDC-4A9A-A496-2B65AB20E6B3", Version = 2)]
    public class SpectrumMeasurementSettings
    {
        [ElvoTraSave("B7134119-2201-4FC2-A600-0C6E202EF24D")]
        public ZMeasurementMode MeasurementMode;

		[ElvoTraSave("E5A0F021-3EB3-436F-A7F2-B1A720A9E7D3", FirstVersion = 2)]
		public bool ZMeasurementModeTrueSurface;

        [ElvoTraSave("D3BD2F95-B0C0-4938-A3A3-73F291BBF2DE")]
        public double FixZPosition;

        /// <summary>
        /// Defaults are autofocus mode and a fixed Z position of 0, while
        /// ZMeasurementModeTrueSurface keeps the bool default of false.
        /// </summary>
        public SpectrumMeasurementSettings()
        {
            MeasurementMode = ZMeasurementMode.Autofocus;
            FixZPosition = 0;
        }
    }

    [ElvoTraSave("B07CD858-D1F3-40E5-AD25-20B1DEA71695", Version = 2)]
    public class CRRConfiguration
    {
        /// <summary>
        /// Cosmic ray removal is on by default, and CRRSettings is created inline so it exists
        /// whether or not it is used.
        /// </summary>
        [ElvoTraSave("7BB39109-9FA5-4855-AFE2-88C430E7CFCA")]
        public bool UseCRR = true;

        [ElvoTraSave("AAEF72C8-EEDB-47F7-AC19-23896E7320CD", FirstVersion = 2)]
        public ElvoTra.Base.CosmicRayRemovalForSpectrumList.Settings CRRSettings = new Base.CosmicRayRemovalForSpectrumList.Settings();
    }
}
