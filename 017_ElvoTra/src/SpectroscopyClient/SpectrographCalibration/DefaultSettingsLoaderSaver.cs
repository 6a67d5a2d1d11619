/*
 * Stores the verify-only flag and each grating's chosen calibration group in an XML file, and
 * restores them into a SpectrographCalibrationVM. Save reads the current file, or a new config
 * when none can be loaded, and merges into it each grating from every turret, matched by
 * identifier. Entries for gratings not on the current turrets are therefore kept. LoadAndUpdateVM
 * reads the same file and applies a stored group only when the grating still offers a group of
 * that name. Both use one file path, fixed when the class is first used.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    [ElvoTraSave("6BC65B90-15B5-467F-B87E-6B014AFD759D")]
    internal class DefaultSettingsConfig
    {
        [ElvoTraSave("48326801-DC8B-4A25-9E03-CD5816F332C4")]
        public bool VerifyOnly;

        [ElvoTraSave("0B081D6B-8462-4C9B-8133-82777A85FDF8")]
        public List<DefaultSettingsForGratingConfig> Gratings = new List<DefaultSettingsForGratingConfig>();
    }

    [ElvoTraSave("FD99FB15-FD90-45E2-ACC5-FCE0C9FD53E7")]
    internal class DefaultSettingsForGratingConfig
    {
        /// <summary>
        /// Null means no group was selected for this grating when settings were saved.
        /// </summary>
        [ElvoTraSave("515545B2-DDA6-4799-B289-1D56895DC114")]
        public string GroupNameOrNull;

        [ElvoTraSave("64366878-B412-4A8D-9D3A-8E3D54AD7AE5")]
        public CalibrationIdentifierConfig Identifier = new CalibrationIdentifierConfig();
    }

    internal static class DefaultSettingsLoaderSaver
    {
        private static readonly string fileName = ElvoTraDirectories.Instance.Service.Spectroscopy.CalibrationDefaultSettingsFile;

        public static void Save(SpectrographCalibrationVM aVM)
        {
            // Loading before writing keeps entries for gratings that are not in the view model
            // now; starting from an empty config would drop them.
            var config = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<DefaultSettingsConfig>(fileName);
            config.VerifyOnly = aVM.VerifyOnly;

            foreach (var gratingVM in aVM.Turrets.SelectMany(x => x.Gratings).ToList())
            {
                var found = config.Gratings.SingleOrNull(x => x.Identifier.IsEqualTo(gratingVM.IdentifierConfig));
                if (found == null)
                {
                    // A grating with no stored entry gets one keyed by the view model's own
                    // identifier, so later loads find it by the same IsEqualTo match.
                    var newConfig = new DefaultSettingsForGratingConfig() { Identifier = gratingVM.IdentifierConfig };
                    config.Gratings.Add(newConfig);
                    found = newConfig;
                }

                // With no group selected this writes null, which clears an older stored choice
                // rather than leaving it in place.
                found.GroupNameOrNull = gratingVM.CalibrationGroup.Value?.GroupName;
            }

            PersistenceXMLSaver.SaveConfigToXMLFile(fileName, config);
        }

        public static void LoadAndUpdateVM(SpectrographCalibrationVM aVM)
        {
            var config = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<DefaultSettingsConfig>(fileName);
            aVM.VerifyOnly = config.VerifyOnly;

            foreach (var gratingVM in aVM.Turrets.SelectMany(x => x.Gratings).ToList())
            {
                var found = config.Gratings.SingleOrNull(x => x.Identifier.IsEqualTo(gratingVM.IdentifierConfig));
                // Gratings with no entry or no stored name keep whatever group the view model
                // already holds.
                if(found != null && found.GroupNameOrNull != null)
                {
                    // Matching is by group name, so a stored name whose group no longer exists is
                    // ignored and the current selection stays.
                    var group = gratingVM.CalibrationGroup.PossibleValueObjects.SingleOrNull(x => x.GroupName == found.GroupNameOrNull);
                    if(group != null)
                    {
                        gratingVM.CalibrationGroup.Value = group;
                    }
                }
            }
        }
    }
}
