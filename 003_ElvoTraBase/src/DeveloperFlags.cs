/*
 * Reads developer switches from a key=value text file and exposes them as static fields grouped by
 * area. Each nested static class passes its own type to DeveloperFlagsLoader.RegisterClass from
 * its static constructor. Its fields are then filled by reflection the first time that class is
 * touched, using keys of the form ClassName.FieldName. The loader reads the file lazily on the
 * first lookup and keeps the parsed dictionary for the rest of the process, so later edits to the
 * file are not seen. IsDevelop uses the bare key IsDevelop, with no class prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
namespace ElvoTra.Base
{
    public static class DeveloperFlags
    {
        /// <summary>
        /// Cache for IsDevelop, where null means not yet read. It is assigned only after a
        /// successful parse, so a parse exception leaves it null and the next call tries again.
        /// </summary>
        private static bool? isDevelop;
        public static bool IsDevelop()
        {
            if (!isDevelop.HasValue)
            {
                // A missing key gives null from the loader, which GetValueOrDefault turns into
                // false. A value that is not a bool throws ElvoTraParseException instead.
                isDevelop = DeveloperFlagsLoader.HasFlagOrNull(nameof(IsDevelop)).GetValueOrDefault();
            }
            return isDevelop.Value;
        }
        /// <summary>
        /// The compiler fills aCaller with the calling member's name, so the exception message
        /// shows which code asked for the missing file.
        /// </summary>
        public static void ThrowIfFileNotExists(string aFileName,[CallerMemberName] string aCaller = "")
        {
            if (!File.Exists(aFileName))
            {
                throw new DeveloperTestException($"Develop Test File not found: \"{aFileName}\"\nCaller: {aCaller}");
            }
        }
        /// <summary>
        /// Private, so code outside DeveloperFlags can only catch it as a plain Exception. The
        /// protected SerializationInfo constructor follows the usual pattern for serializable
        /// exceptions.
        /// </summary>
        [Serializable]
        private class DeveloperTestException : Exception
        {
            public DeveloperTestException()
            {
            }
            public DeveloperTestException(string message) : base(message)
            {
            }
            public DeveloperTestException(string message, Exception innerException) : base(message, innerException)
            {
            }
            protected DeveloperTestException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            }
        }
        public static class LicenseManagement
        {
            /// <summary>
            /// Set by RegisterClass from keys such as LicenseManagement.DisableSupportLicense. A
            /// bool field whose key is absent keeps its default of false.
            /// </summary>
            public static readonly bool DisableSupportLicense;
            public static readonly bool DisableParticleScoutLicense;
            /// <summary>
            /// Runs once, on first access to any member of this class. An exception thrown by the
            /// loader here reaches the caller wrapped in TypeInitializationException, and later
            /// accesses to the class throw again.
            /// </summary>
            static LicenseManagement()
            {
                DeveloperFlagsLoader.RegisterClass(typeof(LicenseManagement));
            }
        }
        public static class UserManagement
        {
            public static readonly bool SupportLicenseDoesNotEnableAllFeatures;
            public static readonly bool SupportLicenseEnablesUserManagementLicense;
#pragma warning disable CA1810 // Initialized reference type static fields inline
            static UserManagement()
#pragma warning restore CA1810 // Initialized reference type static fields inline
            {
                DeveloperFlagsLoader.RegisterClass(typeof(UserManagement));
            }
        }
        public static class MCApp
        {
            public static readonly string OpenCOMParameterPluginAndSearch;
            public static readonly bool SkipWaitingForElvoTraControl;
            public static readonly bool SkipWaitingForVideoService;
            /// <summary>
            /// Nullable bool: with no key in the file it stays null, so callers can tell an
            /// unconfigured flag from an explicit false.
            /// </summary>
            public static readonly bool? AFMDummyLaserActiveOrNull;
            public static readonly bool UseHardwareDummyDelay;
            public static readonly bool FocusStackingWithTopography;
            /// <summary>
            /// Lines are split on '=', so a value that itself contains '=' causes its line to be
            /// dropped, and the field stays null.
            /// </summary>
            public static readonly string FocusStackingSaveImagePath;
            static MCApp()
            {
                DeveloperFlagsLoader.RegisterClass(typeof(MCApp));
            }
        }
        public static class ParticleScout
        {
            public static readonly string ProjectFileNameOrNull;
            public static readonly string ImageFileNameOrNull;
            public static readonly bool CreateParticles;
            public static readonly bool ShowReport;
            public static readonly bool ShowCreateMicroplateItems;
            public static readonly bool UseDummiesIfElvoTraControlNotAvailable;
            public static readonly bool UseHardwareDummyDelay;
            public static readonly bool ShowElvoTraControlDummyView;
            public static readonly bool ShowMeasurement;
            public static readonly bool DoMeasurement;
            public static readonly bool Measurement_CreateRandomSpectraFast;
            public static readonly string Measurement_DummySpectraFileName;
            public static readonly string ImportASCIIFileNameOrNull;
            static ParticleScout()
            {
                DeveloperFlagsLoader.RegisterClass(typeof(ParticleScout));
            }
        }
        public static class TrueMatch
        {
            public static readonly string ImportSpectraFileNameOrNull;
            public static readonly bool ReportTest;
            public static readonly bool SearchTest;
#pragma warning disable CA1810 // Initialized reference type static fields inline
            static TrueMatch()
#pragma warning restore CA1810 // Initialized reference type static fields inline
            {
                DeveloperFlagsLoader.RegisterClass(typeof(TrueMatch));
            }
        }
        public static class ServiceMonitor
        {
            public static readonly bool OpenMicroscopeConfigAndShutdown;
            public static readonly bool OpenFirstCCDCameraSettings;
            public static readonly bool AddDummyErrors;
            public static readonly bool AddCCDDummies;
            public static readonly bool CCDCreateTestImage;
            public static readonly bool OpenWindowOnStart;
            public static readonly bool AlphaControllerEEPROMDummyFX2;
            public static readonly bool AlphaControllerEEPROMDummyFX3;
            public static readonly bool UseTruePowerLaserToolDummy;
            public static readonly string OpenSpecCalibZipsShortCut;
            public static readonly string OpenSpecTurnTableMeasurementShortCut;

            static ServiceMonitor()
            {
                DeveloperFlagsLoader.RegisterClass(typeof(ServiceMonitor));
            }
        }
        public static class InstrumentationService
        {
            public static readonly bool UseNetTCPInsteadOfPipes;
            public static readonly bool AllowUHTSHigherOrderSineCorrection;
            public static readonly bool LogSerialChain3Data;
#pragma warning disable CA1810 // Initialized reference type static fields inline
            static InstrumentationService()
#pragma warning restore CA1810 // Initialized reference type static fields inline
            {
                DeveloperFlagsLoader.RegisterClass(typeof(InstrumentationService));
            }
        }
        public static class ElvoTraDatabase
        {
            public static readonly bool UseTestDatabaseInApp;
            public static readonly bool UseTestDatabaseInOutlookPlugin;
            public static readonly bool UseTestDatabaseOnBlankPC;
            public static readonly bool UseFilledTestDatabaseOnBlankPC;
            public static readonly bool UseTestDatabaseOnBoehmPC;
            public static readonly bool OpenAdminEditorOnStart;
            public static readonly bool DisableDraki;
            public static readonly bool DisableAdminRight;
            /// <summary>
            /// int? fields are filled from an integer value. A missing key leaves null, and text
            /// that int.TryParse rejects throws ElvoTraParseException during type initialization.
            /// </summary>
            public static readonly int? OpenElvoTraSystemID;
            public static readonly int? OpenLicenseID;
            public static readonly int? OpenServiceGroupID;
            public static readonly int? OpenTicketID;
            public static readonly int? OpenProjectID;
            public static readonly bool OpenCalendar;
            public static readonly string CalendarPersonFileName;
            public static readonly bool LogDatabaseQueries;
            static ElvoTraDatabase()
            {
                DeveloperFlagsLoader.RegisterClass(typeof(ElvoTraDatabase));
            }
        }
        public static class HardwareTestApp
        {
            public static readonly bool UseDummyTests;
            static HardwareTestApp()
            {
                DeveloperFlagsLoader.RegisterClass(typeof(HardwareTestApp));
            }
        }
        public static class ExportManager
        {
            public static readonly string WIPFileName;
            public static readonly string ExportFileName;
            public static readonly bool OpenGraphExport;
            static ExportManager()
            {
                DeveloperFlagsLoader.RegisterClass(typeof(ExportManager));
            }
        }
    }
    /// <summary>
    /// Turns the developer flags file into a string dictionary once and answers typed lookups from
    /// it.
    /// </summary>
    internal static class DeveloperFlagsLoader
    {
        /// <summary>
        /// Null until the first lookup. Once ensureDeveloperFlagsLoaded has run it holds a
        /// dictionary, possibly empty, that is never reloaded.
        /// </summary>
        private static Dictionary<string, string> developerFlagsDict;
        /// <summary>
        /// Walks the public fields of aType and writes each one from the file, keyed by type name
        /// plus field name, e.g. ParticleScout.ShowReport. Passing null as the target to SetValue
        /// addresses the static field. Any field type other than bool, bool?, string or int?
        /// throws, so a flag of a new type needs its own branch here.
        /// </summary>
        public static void RegisterClass(Type aType)
        {
            string prefix = $"{aType.Name}.";
            foreach (var field in aType.GetFields())
            {
                string key = prefix + field.Name;
                object value = null;
                if (field.FieldType == typeof(bool) || field.FieldType == typeof(bool?))
                {
                    bool? b = HasFlagOrNull(key);
                    if (!b.HasValue)
                    {
                        // Absent bool keys are skipped rather than written, so the field keeps its
                        // default: false for bool, null for bool?.
                        continue;
                    }
                    value = b.Value;
                }
                else if (field.FieldType == typeof(string))
                {
                    // For string and int? the value is written even when null, which equals the
                    // field default anyway.
                    value = getStringOrNull(key);
                }
                else if (field.FieldType == typeof(int?))
                {
                    value = getIntOrNull(key);
                }
                else { throw new Exception("Unknown DeveloperFlag variable type"); }
                field.SetValue(null, value);
            }
        }
        /// <summary>
        /// bool.TryParse accepts true or false in any letter case. Anything else, such as 1 or yes,
        /// throws with the key and the raw text in the message.
        /// </summary>
        private static bool parseBoolOrThrow(string aKey, string aValue)
        {
            if (!bool.TryParse(aValue, out bool var))
            {
                throw new ElvoTraParseException($"Could not parse DeveloperFlag \"{aKey}\" as bool: \"{aValue}\"");
            }
            return var;
        }
        /// <summary>
        /// Parsed with int.TryParse, so the current culture's number format applies and values
        /// outside the Int32 range are rejected.
        /// </summary>
        private static int? parseIntOrThrow(string aKey, string aValue)
        {
            if (!int.TryParse(aValue, out int var))
            {
                throw new ElvoTraParseException($"Could not parse DeveloperFlag \"{aKey}\" as int: \"{aValue}\"");
            }
            return var;
        }
        /// <summary>
        /// Public because DeveloperFlags.IsDevelop calls it with a key that has no class prefix.
        /// Returns null for a missing key, but a present and invalid value throws rather than
        /// returning null.
        /// </summary>
        public static bool? HasFlagOrNull(string aKey)
        {
            ensureDeveloperFlagsLoaded();
            if (developerFlagsDict == null)  return null;
            var value = developerFlagsDict.GetValueOrNull(aKey);
            if (value != null)
            {
                return parseBoolOrThrow(aKey, value);
            }
            return null;
        }
        private static int? getIntOrNull(string aKey)
        {
            ensureDeveloperFlagsLoaded();
            if (developerFlagsDict == null) return null;
            var value = developerFlagsDict.GetValueOrNull(aKey);
            if(value != null)
            {
                return parseIntOrThrow(aKey, value);
            }
            return null;
        }
        private static string getStringOrNull(string aKey)
        {
            ensureDeveloperFlagsLoaded();
            if (developerFlagsDict == null) return null;
            return developerFlagsDict.GetValueOrNull(aKey);
        }
        private static void ensureDeveloperFlagsLoaded()
        {
            if (developerFlagsDict != null) { return; }
            // The dictionary is created before the file check, so a missing or unreadable file
            // still counts as loaded and is not looked for again on later lookups.
            developerFlagsDict = new Dictionary<string, string>();
            string developerFlagsFileName = Persistence.ElvoTraDirectories.DeveloperFlagsFileName;
            // With no file, every flag keeps its default.
            if (!File.Exists(developerFlagsFileName)) { return; }
            try
            {
                // Each non-blank line is trimmed and split on '=' with empty pieces dropped. Only
                // lines giving exactly two pieces, with a non-blank key and value, survive. For
                // example, 'A.B = true' gives key A.B and value true, and 'A.B==true' also gives
                // two pieces. 'A.B=' gives one piece and 'A=B=C' gives three, so both are ignored.
                var items = File.ReadAllLines(developerFlagsFileName)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => x.Trim())
                    .ToArray()
                    .Select(x => x.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries))
                    .Where(x => x.Length == 2)
                    .Select(x => new[] { x[0].Trim(), x[1].Trim() })
                    .Where(x => !string.IsNullOrWhiteSpace(x[0]) && !string.IsNullOrWhiteSpace(x[1]))
                    .ToList();
                // When a key appears more than once, the first occurrence wins and later lines are
                // ignored. Keys are compared case-sensitively with the dictionary's default
                // comparer.
                foreach (var keyValue in items)
                {
                    if (!developerFlagsDict.ContainsKey(keyValue[0]))
                    {
                        developerFlagsDict.Add(keyValue[0], keyValue[1]);
                    }
                }
            }
            catch (Exception e)
            {
                // Read errors are logged at Info and swallowed. The list is fully built before any
                // Add, so such a failure leaves the dictionary empty and all flags at their
                // defaults.
                ElvoTra.Base.Logger.Log($"Exception loading \"{developerFlagsFileName}\": {e}", ElvoTra.Base.LogLevel.Info);
            }
        }
    }
}
