/*
 * Parses a text file of one or more spectra into ImportedSpectrum objects. All lines are read and
 * trimmed first, and the first non-empty line must be the file header. One pass then tracks the
 * current section and the spectrum being built. Each [SpectrumHeader] line closes the previous
 * spectrum through addSpectrum, which checks the size, resolves the x unit and converts x to nm.
 * The last spectrum is closed after the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    /// <summary>
    /// Reads the TrueMatch ASCII format: the line "[ELVOTRA_TRUEMATCH_ASCII_HEADER]", then per
    /// spectrum a "[SpectrumHeader]" section (Title, ExcitationWavelength, SpectrumSize,
    /// XDataKind = nm or 1/cm), an optional "[SampleMetaData]" section of "type key = value" lines
    /// and a "[SpectrumData]" section of "x y" lines.
    /// </summary>
    public static class ElvoTraASCIIImporter
    {
        private const string fileHeader = "[ELVOTRA_TRUEMATCH_ASCII_HEADER]";
        private static readonly char[] separators = { '\t', ';', ',', ' ' };

        public static ImportedSpectrum[] Import(string aFileName)
        {
            using (var stream = File.OpenRead(aFileName))
            {
                return Import(stream);
            }
        }

        public static ImportedSpectrum[] Import(Stream aStream)
        {
            var lines = new List<string>();
            // Disposing the reader also closes aStream, so a caller of this overload cannot use
            // the stream afterwards.
            using (var reader = new StreamReader(aStream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Trimming makes indented or padded header and section lines still match
                    // exactly.
                    lines.Add(line.Trim());
                }
            }

            // Blank lines before the header are allowed. A file with no non-empty line gives null
            // here and fails the check.
            var firstLine = lines.Find(x => x.Length > 0);
            if (firstLine != fileHeader)
            {
                throw new ElvoTraParseException("Expecting \"" + fileHeader + "\" in the first line");
            }

            var spectra = new List<ImportedSpectrum>();
            SpectrumParts current = null;
            string section = null;
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                // The file header is skipped wherever it appears, and so are blank lines.
                if (line.Length == 0 || line == fileHeader)
                {
                    continue;
                }
                // Any bracketed line switches the section. An unknown section name is accepted,
                // and its lines then match none of the branches below and are ignored.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line;
                    // Only [SpectrumHeader] starts a new spectrum. A second [SpectrumData] section
                    // appends to the current one.
                    if (section == "[SpectrumHeader]")
                    {
                        addSpectrum(spectra, current);
                        current = new SpectrumParts();
                    }
                    continue;
                }
                if (current == null)
                {
                    // i + 1 turns the zero-based index into a one-based line number for the
                    // message.
                    throw ElvoTraParseException.Format("Expecting [SpectrumHeader]", line, i + 1);
                }

                if (section == "[SpectrumHeader]")
                {
                    var keyValue = splitKeyValue(line, i + 1);
                    // A repeated key overwrites the earlier value.
                    current.Header[keyValue[0]] = keyValue[1];
                }
                else if (section == "[SampleMetaData]")
                {
                    var keyValue = splitKeyValue(line, i + 1);
                    // Splits into at most two parts on spaces, so the key may itself contain
                    // spaces. "int Scan Count = 5" gives the type "int", the key "Scan Count" and
                    // the value 5.
                    var typeAndKey = keyValue[0].Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (typeAndKey.Length != 2)
                    {
                        throw ElvoTraParseException.Format("Expecting <type> <key> = <value>", line, i + 1);
                    }
                    current.MetaData[typeAndKey[1]] = parseMetaDataValue(typeAndKey[0], keyValue[1], line, i + 1);
                }
                else if (section == "[SpectrumData]")
                {
                    // Tab, semicolon, comma and space all separate, and runs of them collapse.
                    // "532.1;1200" gives x 532.1 and y 1200. Exactly two columns are required, so
                    // a third column raises an error.
                    var numbers = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    var x = numbers.Length == 2 ? numbers[0].TryParseDoubleInvariant() : null;
                    var y = numbers.Length == 2 ? numbers[1].TryParseFloatInvariant() : null;
                    if (x == null || y == null)
                    {
                        throw ElvoTraParseException.Format("Expecting <xnumber> <ynumber>", line, i + 1);
                    }
                    current.XData.Add(x.Value);
                    current.YData.Add(y.Value);
                }
            }
            // Closes the final spectrum. A file with only the header leaves current null, so the
            // result is an empty array.
            addSpectrum(spectra, current);

            return spectra.ToArray();
        }

        private static void addSpectrum(List<ImportedSpectrum> aSpectra, SpectrumParts aParts)
        {
            if (aParts == null)
            {
                return;
            }

            // Title is optional and defaults to an empty string, which the error messages below
            // then quote.
            var title = aParts.Header.TryGetValue("Title", out var t) ? t : "";
            var excitationWavelength = readHeaderValue(aParts, "ExcitationWavelength");
            // SpectrumSize is parsed as a double and compared with the line count. "3" with three
            // data lines passes, and "3.5" can never match.
            var spectrumSize = readHeaderValue(aParts, "SpectrumSize");
            if (spectrumSize != aParts.XData.Count)
            {
                throw new ElvoTraParseException($"\"{title}\": SpectrumSize = {spectrumSize}, but {aParts.XData.Count} data lines");
            }

            // A missing XDataKind becomes "" and lands in the error branch.
            var xDataKind = aParts.Header.TryGetValue("XDataKind", out var kind) ? kind : "";
            SpectralUnit unit;
            if (xDataKind.EqualsIgnoreCase("nm"))
            {
                unit = SpectralUnit.NM;
            }
            else if (xDataKind.EqualsIgnoreCase("1/cm"))
            {
                unit = SpectralUnit.Wavenumber;
            }
            else
            {
                throw new ElvoTraParseException($"\"{title}\": unknown XDataKind \"{xDataKind}\", expecting \"nm\" or \"1/cm\"");
            }

            // X values are converted to nm with their unit and the excitation wavelength. Y values
            // are kept as read.
            var xData = SpectralUnitConverter.ConvertToNM(aParts.XData.ToArray(), unit, excitationWavelength);
            aSpectra.Add(new ImportedSpectrum(title, aParts.YData.ToArray(), xData, excitationWavelength, aParts.MetaData));
        }

        /// <summary>
        /// A missing key and a non-numeric value both throw, so ExcitationWavelength is required
        /// even for nm data.
        /// </summary>
        private static double readHeaderValue(SpectrumParts aParts, string aKey)
        {
            if (!aParts.Header.TryGetValue(aKey, out var text))
            {
                throw new ElvoTraParseException($"Required header \"{aKey}\" not found");
            }
            var value = text.TryParseDoubleInvariant();
            if (value == null)
            {
                throw new ElvoTraParseException($"Could not convert header \"{aKey}\": {text}");
            }
            return value.Value;
        }

        private static string[] splitKeyValue(string aLine, int aLineNumber)
        {
            // Splits on the first '=' only, so "a = b = c" gives the key "a" and the value "b =
            // c".
            var keyValue = aLine.Split(new[] { '=' }, 2);
            if (keyValue.Length != 2)
            {
                throw ElvoTraParseException.Format("Expecting <key> = <value>", aLine, aLineNumber);
            }
            return new[] { keyValue[0].Trim(), keyValue[1].Trim() };
        }

        private static object parseMetaDataValue(string aType, string aValue, string aLine, int aLineNumber)
        {
            // An unknown type throws inside the switch. A failed parse yields null and is rejected
            // below. bool.TryParse ignores case, so "True" is read as true.
            object value = aType switch
            {
                "string" => aValue,
                "int" => int.TryParse(aValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null,
                "double" => aValue.TryParseDoubleInvariant(),
                "bool" => bool.TryParse(aValue, out var b) ? b : null,
                _ => throw ElvoTraParseException.Format("Unknown type \"" + aType + "\"", aLine, aLineNumber)
            };
            if (value == null)
            {
                throw ElvoTraParseException.Format("Could not convert " + aType + " value", aLine, aLineNumber);
            }
            return value;
        }

        /// <summary>
        /// Collects one spectrum while its sections are read. XData and YData are only added to
        /// together, so their counts always match.
        /// </summary>
        private class SpectrumParts
        {
            public readonly Dictionary<string, string> Header = new Dictionary<string, string>();
            public readonly Dictionary<string, object> MetaData = new Dictionary<string, object>();
            public readonly List<double> XData = new List<double>();
            public readonly List<float> YData = new List<float>();
        }
    }
}
