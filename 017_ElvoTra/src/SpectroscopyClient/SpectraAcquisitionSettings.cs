/*
 * Holds one camera's acquisition choices for a task: the allowed binning and readout modes, the
 * chosen mode of each and an integration time. The public constructor loads both mode lists from
 * the camera tables and picks their defaults. The With methods then return modified copies through
 * the private copying constructor and leave the original untouched. GetSettingsString turns a
 * selection into newline-separated text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using ElvoTra.CCDService.Contracts.Configuration;

namespace ElvoTra.SpectroscopyClient
{
    [ExcludeFromCodeCoverage]
    public class SpectraAcquisitionSettings
    {
        public readonly IReadOnlyList<CCDModeEntry> BinningModes;
        public readonly IReadOnlyList<CCDModeEntry> ReadoutModes;

        public CCDTask AcquisitionTask { get; private set; }
        public TimeSpan IntegrationTime { get; private set; }
        
        public CCDModeEntry ReadoutMode { get; private set; }
        public CCDModeEntry BinningMode { get; private set; }

        /// <summary>
        /// A missing table file is replaced by one default entry with no mode values, so the
        /// default lookup below still finds exactly one; other exceptions from the parser
        /// propagate.
        /// </summary>
        public SpectraAcquisitionSettings(CCDTask acquisitionTask,  int aElvoTraCCDTypeNumber, string aCameraVendor)
        {
            AcquisitionTask = acquisitionTask;

            try
            {
                BinningModes = CameraTableParser.LoadBinningModes(aElvoTraCCDTypeNumber, aCameraVendor).GetEntriesByTask(AcquisitionTask);
            }
            catch (FileNotFoundException)
            {
                //Camera specific settings not found, workaround for unknown cameras or unknown tasks
                BinningModes = new [] { new CCDModeEntry(acquisitionTask, "dummy Default", new List<ModeAndValue>(), true)};
            }
            try
            {
                ReadoutModes = CameraTableParser.LoadReadOutModes(aElvoTraCCDTypeNumber, aCameraVendor).GetEntriesByTask(AcquisitionTask);
            }
            catch (FileNotFoundException)
            {
                //Camera specific settings not found, workaround for unknown cameras or unknown task
                ReadoutModes = new [] { new CCDModeEntry(acquisitionTask, "dummy Default", new List<ModeAndValue>(), true) };
            }

            // A new settings object starts with zero integration time until WithIntegrationTime
            // replaces it.
            IntegrationTime = TimeSpan.Zero;

            // Single throws when a list has no default or more than one, and both cases become the
            // same missing-defaults exception.
            try
            {
                ReadoutMode = ReadoutModes.Single(aMode => aMode.IsDefault);
                BinningMode = BinningModes.Single(aMode => aMode.IsDefault);
            }
            catch (InvalidOperationException)
            {
                throw new Exception($"Missing Defaults for {acquisitionTask} of CCD Type {aElvoTraCCDTypeNumber} from {aCameraVendor}.\nMake sure ElvoTra Instrumentation Service Setup is installed.");
            }
        }

        public SpectraAcquisitionSettings WithIntegrationTime(TimeSpan aTimeSpan)
        {
            return new SpectraAcquisitionSettings(this) { IntegrationTime = aTimeSpan };
        }

        public SpectraAcquisitionSettings WithReadoutMode(CCDModeEntry aReadoutMode)
        {
            // Membership uses CCDModeEntry's equality, so an entry that does not compare equal to
            // one in this object's list is rejected.
            if (!ReadoutModes.Contains(aReadoutMode))
            {
                throw new Exception($"Readout Mode {aReadoutMode} is not supported for this Camera");
            }


            return new SpectraAcquisitionSettings(this) {ReadoutMode = aReadoutMode};
        }

        public SpectraAcquisitionSettings WithBinningMode(CCDModeEntry aBinningMode)
        {
            if (!BinningModes.Contains(aBinningMode))
            {
                throw new Exception($"Binning Mode {aBinningMode} is not supported for this Camera");
            }

            return new SpectraAcquisitionSettings(this) { BinningMode = aBinningMode };
        }

        /// <summary>
        /// Copies share the same mode list instances; only the property set in the caller's object
        /// initializer differs.
        /// </summary>
        private SpectraAcquisitionSettings(SpectraAcquisitionSettings previous)
        {
            BinningModes = previous.BinningModes;
            ReadoutModes = previous.ReadoutModes;
            AcquisitionTask = previous.AcquisitionTask;
            IntegrationTime = previous.IntegrationTime;
            ReadoutMode = previous.ReadoutMode;
            BinningMode = previous.BinningMode;
        }


        public string GetCurrentSettingsString()
        {
            return GetSettingsString(BinningMode, ReadoutMode, IntegrationTime);
        }

        /// <summary>
        /// Binning values come first, then readout values, each on its own line; the integration
        /// time line is appended only when a value is given, and GetCurrentSettingsString always
        /// passes one, so a fresh object ends with IntegrationTime = 0.
        /// </summary>
        public static string GetSettingsString(CCDModeEntry aBinningMode, CCDModeEntry aReadoutMode, TimeSpan? aIntegrationTime = null)
        {
            var res = string.Join(Environment.NewLine, aBinningMode.ModeAndValuesAsString,
                                                        aReadoutMode.ModeAndValuesAsString);
            if (aIntegrationTime != null)
            {
                var integrationTimeSetting = GetIntegrationTimeSettingString(aIntegrationTime.Value);
                res = string.Join(Environment.NewLine, res, integrationTimeSetting);
            }
            return res;
        }

        private static string GetIntegrationTimeSettingString(TimeSpan aIntegrationTime)
        {
            // Seconds are written with the invariant culture, so 1.5 seconds gives IntegrationTime
            // = 1.5 whatever the local decimal separator.
            return "IntegrationTime = " + aIntegrationTime.TotalSeconds.ToString(CultureInfo.InvariantCulture);
        }
    }
}
