/*
 * Imports particles from a tab-separated text file, plus an optional spectra file, into a new
 * ProjectData. Import parses the particle file first. It then looks for a "_Spectra" file next to
 * it and asks the user to browse when that file is missing. Finally it attaches one spectrum to
 * each particle by position. Particle and spectrum parse errors are shown as errors, and other
 * failures go to the file-exception handler; in both cases the result is null. A count mismatch
 * between spectra and particles only shows an error, and the particles are still returned without
 * spectra.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ParticleManager;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.ImportExport.Import
{
    static class ImportFromASCII
    {
        internal static string? GetFileNameForParticlesOrNull()
        {
            var title = "Open File";
            var fileType = "Particle ASCII File|*.txt";
            return OpenFileDialog.ShowAndGetFileNameOrNull(title, fileType);
        }

        private static string? getSpectraFileNameOrNull(string aFileName)
        {
            string name = Path.GetFileNameWithoutExtension(aFileName);
            name += "_Spectra";
            // For example, "D:\data\run.txt" becomes "D:\data\run_Spectra.txt"; the particle
            // file's extension is kept.
            string filePath = Path.GetDirectoryName(aFileName) + Path.DirectorySeparatorChar + name + Path.GetExtension(aFileName);
            if (!File.Exists(filePath))
            {
                // If the user declines, or cancels the browse dialog, the result is null and no
                // spectra are loaded.
                if (DialogHelper.ShowYesNo("Spectrum File not found:\n\n" + filePath + "\n\nDo you want to browse a spectrum file?").IsYesOrOK())
                    filePath = OpenFileDialog.ShowAndGetFileNameOrNull("Open File", "Particle Spectra File|*.txt");
                else
                    filePath = null;
            }
            return filePath;
        }


        internal static IProjectData? Import(string aFileName)
        {
            try
            {
                // The particle file is parsed before the spectra file is looked for, so a broken
                // particle file fails without any prompt.
                var parsedParticles = parseParticles(File.ReadAllLines(aFileName).ToList());
                var spectraFileName = getSpectraFileNameOrNull(aFileName);
                loadSpectra(parsedParticles, spectraFileName);
                return new ProjectData(parsedParticles, null, null);

            }
            catch (Exception ex) when (ex is ParticleParseException || ex is SpectraParseException)
            {
                // The message names "spectra" or "particles" according to which parser threw.
                string elementsName = "particles";
                if (ex is SpectraParseException)
                    elementsName = "spectra";
                DialogHelper.ShowError("Error reading " + elementsName + " from file:\n\n" + ex.Message, "ElvoTra Error", ex.ToString());
            }
            catch (Exception ex)
            {
                // Exceptions that are not parse errors are handled as file-access problems or
                // rethrown.
                FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(ex, "Error accessing file");
            }
            return null;
        }

        private static void loadSpectra(List<Particle> aParticleList, string? aSpectraFileName)
        {
            if (aSpectraFileName != null)
            {
                var lines = File.ReadAllLines(aSpectraFileName);
                var particleNames = aParticleList.Select(x => x.Name).ToList();
                var spectra = parseSpectraLines(lines.ToList(), particleNames);
                // For example, 3 particles and a spectra file with 4 data rows give 4 spectra. The
                // error is shown and none of the particles gets a spectrum.
                if (spectra.Count != aParticleList.Count)
                {
                    DialogHelper.ShowError("Number of spectra does not match the number of particles");
                    return;
                }
                // Spectra are matched to particles by row order only; the names in the spectra
                // file are not compared.
                for (int i = 0; i < aParticleList.Count; i++)
                {
                    var particle = aParticleList[i];
                    var spectrum = spectra[i];
                    particle.SetSpectrum(spectrum);
                }
            }
        }

        private static List<ArbitrarySpacedRamanSpectrumDB> parseSpectraLines(List<string> aLines, List<string> aNames)
        {
            // Every imported spectrum uses this fixed excitation wavelength of 532. It drives the
            // x-value conversion and is also stored in each spectrum.
            var aExcitationWavelength = 532d;
            var spectra = new List<ArbitrarySpacedRamanSpectrumDB>();
            if (aLines.Count < 2)
                throw new SpectraParseException("At least 2 lines expected");

            // Row 0 holds the x axis and has no leading name cell. Each data row has one name cell
            // followed by as many y values as there are x values.
            var xValueString = aLines[0].Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (xValueString.Length < 2)
                throw new SpectraParseException("At least 2 X-Values expected");
            try
            {
                double[] xValues = xValueString.Select(x => double.Parse(x, ASCIIImportExportHelper.ImportExportASCIINumberFormat)).ToArray();
                // The x values are read as wavenumbers and converted to nanometres with the fixed
                // excitation wavelength, before any data row is parsed.
                xValues = xValues.Select(x => WavenumberConverter.WavenumberToNanometer(x, aExcitationWavelength)).ToArray();
                for (int i = 1; i < aLines.Count; i++)
                {
                    var values = aLines[i].Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    // Because empty cells are removed when splitting, a blank value shifts the row
                    // and fails the count check below.
                    values = values.Skip(1).ToArray(); // first cell is name
                    if (values.Length != xValueString.Length)
                        throw new SpectraParseException("Wrong number of values in line " + i + ". Found " + values.Length + ", Expecting " + xValueString.Length + " values.");


                    var yValues = values.Select(x => float.Parse(x, ASCIIImportExportHelper.ImportExportASCIINumberFormat)).ToArray();

                    var name = "No Name";
                    var nameIndex = i - 1;
                    // Names are taken from the particle list by row position. Rows beyond the
                    // number of particles are named "No Name".
                    if (nameIndex <= aNames.Count - 1)
                        name = aNames[nameIndex];

                    var spectrum = new ArbitrarySpacedRamanSpectrumDB(DatabaseIdentifier.CreateNew(), name, aExcitationWavelength, xValues, yValues);
                    spectra.Add(spectrum);
                }
            }
            catch (FormatException ex)
            {
                // Number format errors are rewrapped so that Import reports them as spectrum
                // errors rather than file errors.
                throw new SpectraParseException("Could not parse numbers: " + ex.Message, ex);
            }
            return spectra;
        }

        private static List<Particle> parseParticles(List<string> aLines)
        {
            var particles = new List<Particle>();
            if (aLines.Count < 2)
                throw new ParticleParseException("At least 2 lines expected");

            // The first header column belongs to the particle name; every later header becomes a
            // property name through NameAndUnit.
            var header = aLines[0].Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (header.Length < 2)
                throw new ParticleParseException("At least 2 columns headers expected");

            for (int i = 1; i < aLines.Count; i++)
            {
                var values = aLines[i].Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Empty cells are dropped by the split. For example, the row "P1\t\t3" yields 2
                // values under a 3-column header and is rejected.
                if (values.Length != header.Length)
                    throw new ParticleParseException("Wrong number of values in line " + i + ". Found " + values.Length + ", Expecting " + header.Length + " values.");
                var particle = new Particle(values[0]);
                for (int j = 1; j < header.Length; j++)
                {
                    // Cells that do not parse as numbers are skipped silently, so a particle can
                    // lack some properties. For example, the row "P1\t12.5\tn/a" stores only the
                    // first property.
                    if (double.TryParse(values[j], NumberStyles.Any, ASCIIImportExportHelper.ImportExportASCIINumberFormat, out double result))
                    {
                        var propertyName = new NameAndUnit(header[j]);
                        particle.Properties.Add(propertyName, result);
                    }
                }
                particles.Add(particle);
            }
            return particles;
        }

        /// <summary>
        /// ParticleParseException is thrown by parseParticles and caught in Import, where it
        /// produces the particle error message.
        /// </summary>
        [Serializable]
        public class ParticleParseException : Exception
        {
            public ParticleParseException() { }
            public ParticleParseException(string message) : base(message) { }
            public ParticleParseException(string message, Exception inner) : base(message, inner) { }
            protected ParticleParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// SpectraParseException is thrown by parseSpectraLines and caught in Import, where it
        /// produces the spectrum error message.
        /// </summary>
        [Serializable]
        public class SpectraParseException : Exception
        {
            public SpectraParseException() { }
            public SpectraParseException(string message) : base(message) { }
            public SpectraParseException(string message, Exception inner) : base(message, inner) { }
            protected SpectraParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
    }
}
