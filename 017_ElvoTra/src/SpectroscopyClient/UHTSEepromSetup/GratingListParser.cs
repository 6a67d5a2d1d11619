/*
 * Loads the grating catalog from the configured gratings file. LoadFromFileOrEmptyShowWarning
 * reads the file's text, and ParseFromCSV turns each CSV row into a SetupGrating. If the file or
 * its directory is missing, or parsing throws, the user sees a warning and the caller gets an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
    public static class GratingListParser
    {
        public static IEnumerable<SetupGrating> LoadFromFileOrEmptyShowWarning()
        {
            try
            {
                return ParseFromCSV(System.IO.File.ReadAllText(ElvoTraDirectories.Instance.Service.Spectroscopy.GratingsFile));
            }
            catch (Exception e) when (e is System.IO.FileNotFoundException || e is System.IO.DirectoryNotFoundException || e is ElvoTraParseException)
            {
                DialogHelper.ShowWarning("Error loading Grating List:\n\n" + e.Message, "ElvoTra Warning", e.ToString());
                return new List<SetupGrating>();
            }
        }

        /// <summary>
        /// ToList maps every row immediately, so a failure during mapping is raised inside the
        /// caller's try block rather than later when the list is enumerated.
        /// </summary>
        public static IEnumerable<SetupGrating> ParseFromCSV(string aString) => CSVLoader.LoadCSV<GratingCSV>(aString).Select(x => new SetupGrating(x.GratingTypeID, x.DisplayName, x.GroovesPerMM, x.BlazeWavelengthNM)).ToList();

        private class GratingCSV
        {
            public readonly string GratingTypeID;
            public readonly string DisplayName;
            public readonly float GroovesPerMM;
            public readonly float BlazeWavelengthNM;
        }
    }
}
