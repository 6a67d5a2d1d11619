/*
 * Imports a plain text matrix whose first line holds the X values and whose every later non-blank
 * line holds one spectrum's Y values, split on tab, semicolon or comma. Whether Y lines begin with
 * a caption is decided once, from the first line: a leading separator there marks an empty caption
 * cell above a caption column. Every line goes through parseLine, and each Y line must match the X
 * length. X may then be converted from wavenumbers to nanometers according to the import options,
 * before each spectrum is checked and wrapped.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    /// <summary>
    /// Supports and auto detects:
    /// 
    /// (Headers + Data rows -> Optional tab, semicolon or comma separation)
    /// RamanSPY (.txt)
    /// Spectragryph (.csv)
    /// Thermo Fisher OMNIC ASCII (.csv)
    ///
    /// or these formats, without défined headers: (Optional tab, semicolon or comma separation + Optional repeating caption for each column)
    /// Labram HR800 (.txt)
    /// Horiba LabRam HR Evolution LabSpec 6 (.txt)
    /// Horiba Raman microscopes (.txt)
    ///
    /// Caption detection is done automatically - if yes, caption are used as spectrum names instead of the file name.
    /// </summary>
    public static class RowsASCIIImporter
    {
        /// <summary>
        /// Any of these characters separates values, and they may be mixed within one line.
        /// </summary>
        private static readonly char[] separators = {'\t', ';', ','};

        public static ImportedSpectrum[] Import(string aFileName)
        {
            var lines = File.ReadAllLines(aFileName);
            // The first line supplies X, so at least one Y line must follow it.
            if (lines.Length < 2)
            {
                throw new ElvoTraParseException("Expecting at least 2 lines");
            }
            var firstLine = lines[0];
            if (firstLine.Length < 1)
            {
                throw new ElvoTraParseException("First Line is empty. Expecting X-Data.");
            }
            
            // Example: "\t400\t401\t402\t403" starts with a tab, so every Y line must start with a
            // caption; "400,401,402,403" has no captions.
            var hasCaptions = separators.Any(x => firstLine[0] == x); // Captions are only possible if the separator is at the start
            // Line number 0 tells parseLine this is the X line, where a leading separator is
            // expected. X is parsed as float and then widened to double.
            var xData = parseLine(firstLine, hasCaptions, 0).Data.Select(x => (double)x).ToArray();
            if (xData.Length < 4)
            {
                throw new ElvoTraParseException("At least 4 Data Points are required for each spectrum");
            }
            
            var spectra = new List<CaptionAndData>();

            lines = lines.Skip(1).ToArray();
            var lineNumber = 0;
            foreach (var aLine in lines)
            {
                lineNumber++;
                if (string.IsNullOrWhiteSpace(aLine))
                {
                    continue;
                }
                
                var spectrum = parseLine(aLine, hasCaptions, lineNumber);

                if (spectrum.Data.Length != xData.Length)
                {
                    throw new ElvoTraParseException("XData Length = " + xData.Length + ", but YData Length = " + spectrum.Data.Length + " (Line " + lineNumber + ")");
                }

                spectra.Add(spectrum);
            }

            var wavelength = SpectrumImportOptionsConfig.Instance.ExcitationWavelength;
            
            // The wavelength is stored on every spectrum either way, but X is converted only when
            // the options say wavenumbers.
            if (SpectrumImportOptionsConfig.Instance.Unit == SpectrumImportUnit.Wavenumbers)
            {
                xData = xData.Select(x => WavenumberConverter.WavenumberToNanometer(x, wavelength)).ToArray();
            }

            var importedSpectra = new List<ImportedSpectrum>();
            
            var fileNamePart = Path.GetFileNameWithoutExtension(aFileName);

            foreach (var aSpec in spectra)
            {
                string? name = null;
                if (hasCaptions)
                {
                    name = aSpec.Caption;
                }

                // With captions, parseLine either returns a caption or throws, so this fallback
                // applies only to caption-less files. Example: three spectra from "sample.txt"
                // become "sample 1", "sample 2" and "sample 3", while a single one is just
                // "sample".
                if (name == null)
                {
                    name = fileNamePart;
                    if (spectra.Count > 1)
                    {
                        name += " " + (importedSpectra.Count + 1);
                    }
                }

                EquidistantDataHelper.ThrowParseExceptionIfEquidistantNotPossible(aSpec.Data, xData, wavelength);
                
                var importedSpec = new ImportedSpectrum(name, aSpec.Data, xData, wavelength, new Dictionary<string, object>());
                importedSpectra.Add(importedSpec);
            }

            return importedSpectra.ToArray();
        }

        private static CaptionAndData parseLine(string aLine, bool aHasCaptions, int aLineNumber)
        {
            // A line shorter than two characters cannot hold two values.
            if (aLine.Length < 2)
            {
                throw new ElvoTraParseException("Line " + aLineNumber + " has no data");
            }

            // RemoveEmptyEntries drops empty cells, including the one before a leading separator,
            // so the X line yields only numbers.
            var aSplit = aLine.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            if (aSplit.Length < 2)
            {
                throw new ElvoTraParseException("Missing Data in Line " + aLineNumber);
            }
            
            string? aCaption = null;
            int d = 0;
            if (aHasCaptions)
            {
                // On a Y line a leading separator means an empty caption, which is refused. On the
                // X line it is expected, and the placeholder caption is never used as a name.
                if (separators.Any(x => x == aLine[0]))
                {
                    if (aLineNumber == 0)
                    {
                        aCaption = "XDataDummy";
                    }
                    else
                    {
                        throw new ElvoTraParseException("Expecting Caption in Line " + aLineNumber);
                    }
                }
                else
                {
                    // The caption is the first token; d = 1 skips it when parsing the numbers.
                    aCaption = aSplit[0];
                    d = 1;
                }
            }

            var aSpecData = aSplit.Skip(d).Select(x =>
            {
                var aF = x.TryParseFloatInvariant();
                if (aF == null)
                {
                    throw new ElvoTraParseException("Can't parse floating point string \"" + x + "\" in Line " + aLineNumber);
                }

                return aF.Value;
            }).ToArray();

            return new CaptionAndData(aCaption, aSpecData);
        }

        /// <summary>
        /// Caption is null when the file has no captions.
        /// </summary>
        private record CaptionAndData(string? Caption, float[] Data);
    }
}
#nullable restore
