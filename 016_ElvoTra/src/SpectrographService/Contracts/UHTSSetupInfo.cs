/*
 * Loads the list of UHTS setups from a CSV file into immutable UHTSSetupInfo objects. LoadFromFile
 * reads the file at the path from ElvoTraDirectories and passes its text to ParseFromCSV.
 * ParseFromCSV has CSVLoader fill one UHTSSetupInfoCSV row per entry and turns each row into a
 * UHTSSetupInfo with split grating ID lists. LoadFromFileOrEmptyShowWarning turns known load
 * errors into a warning dialog and an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ElvoTra.Base.Persistence;
using ElvoTra.Base;

namespace ElvoTra.SpectrographService.Contracts
{
    public class UHTSSetupInfo
    {
        /// <summary>
        /// Both ID sequences are copied into new read-only lists, so later changes to the caller's
        /// collections do not show here; a null sequence makes ToList throw ArgumentNullException.
        /// </summary>
        public UHTSSetupInfo(string aDisplayName, int aHardwareTypeIDNumber, float aFocalLengthMM, float aGammaDegrees, float aDeltaDegrees, float aStartupWavelength, IEnumerable<string> aValidGratingIDs, IEnumerable<string> aDefaultGratingIDs)
        {
            DisplayName = aDisplayName;
            HardwareTypeIDNumber = aHardwareTypeIDNumber;
            FocalLengthMM = aFocalLengthMM;
            GammaDegrees = aGammaDegrees;
            DeltaDegrees = aDeltaDegrees;
            StartupWavelength = aStartupWavelength;
            ValidGratingIDs = aValidGratingIDs.ToList().AsReadOnly();
            DefaultGratingIDs = aDefaultGratingIDs.ToList().AsReadOnly();
        }

        public string DisplayName { get; }
        public int HardwareTypeIDNumber { get; }
        public float FocalLengthMM { get; }
        public float GammaDegrees { get; }
        public float DeltaDegrees { get; }
        public float StartupWavelength { get; }
        public IReadOnlyList<string> ValidGratingIDs { get; }
        public IReadOnlyList<string> DefaultGratingIDs { get; }
    }

    public static class UHTSSetupInfoParser
    {
        /// <summary>
        /// Catches only a missing file or folder and ElvoTraParseException, shows a warning and
        /// returns an empty list; any other exception reaches the caller.
        /// </summary>
        public static IEnumerable<UHTSSetupInfo> LoadFromFileOrEmptyShowWarning()
        {
            try 
            {
                return LoadFromFile();
            }
            catch (Exception x) when (x is FileNotFoundException || x is DirectoryNotFoundException || x is ElvoTraParseException) 
            {
                Base.DialogHelper.ShowWarning($"Error loading Spectrograph List:\n\n{x.Message}", "ElvoTra Warning", x.ToString());
                return new List<UHTSSetupInfo>();
            }
        }

        public static IEnumerable<UHTSSetupInfo> LoadFromFile()
        {
            return ParseFromCSV(File.ReadAllText(ElvoTraDirectories.Instance.Service.Spectroscopy.UHTSSetupInfoFile));
        }

        public static IEnumerable<UHTSSetupInfo> ParseFromCSV(string aString)
        {
            // ToList runs the whole conversion inside this call, so a parse exception is raised
            // where LoadFromFileOrEmptyShowWarning can catch it, not later during enumeration.
            return CSVLoader.LoadCSV<UHTSSetupInfoCSV>(aString).Select(x =>
            {
                // Splitting on single spaces keeps empty parts: "G1  G2" gives "G1", "", "G2", and
                // all three are stored. Only an entry whose parts are all empty or whitespace,
                // such as "" or "  ", is rejected.
                var validGratings = x.ValidGratingTypeIDs.Split(' ');
                if(!validGratings.Any(id => !string.IsNullOrWhiteSpace(id)))
                {
                    throw new ElvoTraParseException("UHTS Setup File contains an entry without valid gratings");
                }
                // Default IDs are split the same way but not checked, so an empty column yields a
                // list holding one empty string.
                var defaultGratings = x.DefaultGratingIDs.Split(' ');
                return new UHTSSetupInfo(x.DisplayName, x.HardwareID, x.FocalLengthMM, x.GammaDegree, x.DeltaDegree, x.StartupWavelength, validGratings, defaultGratings);
            }).ToList();
        }

        class UHTSSetupInfoCSV
        {
            /// <summary>
            /// The string fields start as empty strings rather than null.
            /// </summary>
            public readonly string SetupID = "";
            public readonly string DisplayName = "";
            public readonly int HardwareID;
            public readonly float FocalLengthMM;
            public readonly float GammaDegree;
            public readonly float DeltaDegree;
            public readonly float StartupWavelength;
            public readonly string ValidGratingTypeIDs = "";
            public readonly string DefaultGratingIDs = "";
            public UHTSSetupInfoCSV() { }
        }
    }

}
