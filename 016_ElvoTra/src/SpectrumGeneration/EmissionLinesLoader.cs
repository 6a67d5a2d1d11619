/*
 * Loads the atomic emission line table and the Raman peak table from CSV files whose paths come
 * from the ElvoTraDirectories singleton. Each method reads the whole file, parses it, and returns
 * a read-only list. A missing file or directory, or an ElvoTraParseException, gives null instead
 * of an exception. Any other exception propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using System.IO;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectrumGeneration
{
    public class EmissionLinesLoader
    {
        public static IReadOnlyCollection<EmissionLineCSV> LoadEmissionLinesFromCSVFileOrNull()
        {
            var filePath = ElvoTraDirectories.Instance.Service.Spectroscopy.AtomEmissionLinesFile;
            try
            {
                var fileContents = File.ReadAllText(filePath);
                // The parsed rows are materialized here, so any parse failure during enumeration
                // is raised inside the try and caught by the filter.
                return CSVLoader.LoadCSV<EmissionLineCSV>(fileContents).ToList().AsReadOnly();
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException || e is ElvoTraParseException)
            {
                return null;
            }

        }
        public static IReadOnlyCollection<RamanPeaksCSV> LoadRamanPeaksFromCSVFileOrNull()
        {
            var filePath = ElvoTraDirectories.Instance.Service.Spectroscopy.RamanPeaksFile;
            try
            {
                var fileContents = File.ReadAllText(filePath);
                // Same handling as the emission line loader, only with a different file and row
                // type.
                return CSVLoader.LoadCSV<RamanPeaksCSV>(fileContents).ToList().AsReadOnly();
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException || e is ElvoTraParseException)
            {
                return null;
            }

        }
    }
}
