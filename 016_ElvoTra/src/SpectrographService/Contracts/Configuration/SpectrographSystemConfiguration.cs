/*
 * Groups up to three spectrograph configurations into one system configuration, in three fields
 * whose OrNull names mark that a slot may stay empty. The constructors fill slots from the first
 * one onward and leave the rest null. No slot is checked for null or for duplicates.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectrographService.Contracts.Configuration
{
    [ElvoTraSave("494E3342-058C-472C-A77C-73EC4A89E92F")]
    public class SpectrographSystemConfiguration
    {
        [ElvoTraSave("814C547E-AD34-4613-8134-2A68A5106DF9")]
        public SpectrographConfiguration Spectrograph1OrNull;

        [ElvoTraSave("1634BF74-64D8-4319-9C2B-561948B7AE80")]
        public SpectrographConfiguration Spectrograph2OrNull;

        [ElvoTraSave("D3B6FA68-9BBA-4DAB-901D-A04E56B0D451")]
        public SpectrographConfiguration Spectrograph3OrNull;

        /// <summary>
        /// Leaves all three slots null; the other constructors chain here first and then assign.
        /// </summary>
        public SpectrographSystemConfiguration() { }
        public SpectrographSystemConfiguration(SpectrographConfiguration spectrograph1) : this()
        {
            Spectrograph1OrNull = spectrograph1;
        }
        public SpectrographSystemConfiguration(SpectrographConfiguration spectrograph1, SpectrographConfiguration spectrograph2) : this()
        {
            Spectrograph1OrNull = spectrograph1;
            Spectrograph2OrNull = spectrograph2;
        }
        public SpectrographSystemConfiguration(SpectrographConfiguration spectrograph1, SpectrographConfiguration spectrograph2, SpectrographConfiguration spectrograph3) : this()
        {
            Spectrograph1OrNull = spectrograph1;
            Spectrograph2OrNull = spectrograph2;
            Spectrograph3OrNull = spectrograph3;
        }
    }
}
