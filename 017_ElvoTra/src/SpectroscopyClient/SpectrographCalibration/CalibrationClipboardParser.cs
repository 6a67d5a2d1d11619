/*
 * Turns exported calibration text into a header plus one GratingInfo per grating. Parse first
 * splits the text into non-blank lines. getHeaderOrThrow then reads the header lines and removes
 * them from that shared list. calculateGratingIndices finds each block by its GratingIndex line in
 * the shortened list, and parseGrating copies each block out so the type-specific parsers can
 * consume it from the front. The header must be read first, because the block positions refer to
 * the list after the header is removed. Values are picked by line position and tab-separated
 * column, and most failed checks throw ElvoTraParseException quoting the offending line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    /// <summary>
    /// Parses tab-separated calibration text exported from the instrument control software. The
    /// first line must be the import marker, then fixed header lines, then one block per grating
    /// that starts with a GratingIndex line. Every malformed line raises ElvoTraParseException.
    /// </summary>
    class CalibrationClipboardParser
    {
        /// <summary>
        /// Matched by name against the SpectrographType header value. It decides whether the header
        /// has a CCD pixel line and which block layout parseGratingByType expects.
        /// </summary>
        public enum SpectrographType { UHTS, Acton, Fixed }

        /// <summary>
        /// Column separator for every key-value and data line. All splits use RemoveEmptyEntries,
        /// so a run of tabs counts as one separator.
        /// </summary>
        private const char separator = '\t';

        /// <summary>
        /// Returned by Parse. GratingInfos is a fully built List in the order the GratingIndex
        /// lines appear in the text.
        /// </summary>
        public class Result
        {
            public readonly Header Header;
            public readonly IEnumerable<GratingInfo> GratingInfos;

            public Result(Header header, IEnumerable<GratingInfo> aGratingInfos)
            {
                Header = header;
                GratingInfos = aGratingInfos;
            }
        }

        /// <summary>
        /// CCDNumPixels stays null for Acton and Fixed, because only UHTS headers carry that extra
        /// line.
        /// </summary>
        public class Header
        {
            public readonly string SpectrographName;
            public readonly SpectrographType SpectrographType;
            public readonly string SerialNumber;
            public readonly int NumGratings;
            public readonly int? CCDNumPixels;

            public Header(string aSpectrographName, SpectrographType aSpectrographType, string aSerialNumber, int aNumGratings, int? aCCDNumPixels)
            {
                SpectrographName = aSpectrographName;
                SpectrographType = aSpectrographType;
                SerialNumber = aSerialNumber;
                NumGratings = aNumGratings;
                CCDNumPixels = aCCDNumPixels;
            }
        }

        /// <summary>
        /// Exactly one of Config and UHTSPeakInfos is set: Config for Acton and Fixed,
        /// UHTSPeakInfos for UHTS. GroovesPerMM is null only for Fixed. GratingIndex0Based holds
        /// the number exactly as written in the GratingIndex line.
        /// </summary>
        public class GratingInfo
        {
            public readonly int GratingIndex0Based;
            public readonly int? GroovesPerMM;
            public readonly CalibrationResultConfigBase Config;
            public readonly IEnumerable<PeakInfoFromCalibSpectrumUHTS> UHTSPeakInfos;

            public GratingInfo(int aGratingIndex0Based, int? aGroovesPerMM, CalibrationResultConfigBase aConfig, IEnumerable<PeakInfoFromCalibSpectrumUHTS> aPeakInfos)
            {
                GratingIndex0Based = aGratingIndex0Based;
                GroovesPerMM = aGroovesPerMM;
                Config = aConfig;
                UHTSPeakInfos = aPeakInfos;
            }
        }

        public static Result Parse(string aText)
        {
            var lines = getLinesWithoutEmptyLines(aText);
            // Must run before block detection. It removes the header lines from the list in place,
            // and the block start indices below refer to the shortened list.
            var header = getHeaderOrThrow(lines);
            // ToList parses every grating right here, so a malformed block throws inside Parse
            // rather than later when a caller enumerates GratingInfos.
            var gratingInfos = calculateGratingIndices(lines, header.NumGratings).Select(x => parseGrating(lines, header.SpectrographType, x)).ToList();
            return new Result(header, gratingInfos);
        }

        private static List<string> getLinesWithoutEmptyLines(string aText)
        {
            // Normalising CRLF first keeps a trailing carriage return off every value once the
            // text is split on line feeds.
            aText = aText.Replace("\r\n", "\n");
            // Whitespace-only lines are dropped, so blank lines anywhere in the export do not
            // disturb the positional reads below.
            return aText.Split('\n').ToList().Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        }

        private static Header getHeaderOrThrow(List<string> aLines)
        {
            // Six lines are the minimum: five common header lines plus either the UHTS CCD pixel
            // line or the first grating line. This guarantees that aLines[0] exists after the
            // removal below. The marker must equal the first line exactly, including case and any
            // surrounding spaces.
            if (aLines.Count < 6 || aLines[0] != $"[ElvoTraCalibrationImportASCII]")
                throw new ElvoTraParseException("Wrong Text in Clipboard.\nUse ElvoTra Control Help Menu - Support - Export Spectrograph Calibrations");

            // Header values are read by position: type, name, serial number and grating count, in
            // that order.
            var type = getTypeOrThrow(aLines[1]);
            var name = parseValueFromKey("SpectrographName", aLines[2]);
            var serialNumber = parseValueFromKey("SerialNumber", aLines[3]);
            var numGratings = parseIntFromKeyOrThrow("NumberOfGratingsInstalled", aLines[4]);

            // Removes the marker and the four header lines from the caller's list, which Parse
            // relies on.
            aLines.RemoveRange(0, 5);

            int? ccdNumPixels = null;
            // UHTS exports add a CCDNumberOfPixels line straight after the grating count. The
            // other types have no such line.
            if (type == SpectrographType.UHTS)
            {
                ccdNumPixels = parseIntFromKeyOrThrow("CCDNumberOfPixels", aLines[0]);
                aLines.RemoveAt(0);
            }

            return new Header(name, type, serialNumber, numGratings, ccdNumPixels);
        }

        private static SpectrographType getTypeOrThrow(string aLine)
        {
            // Enum.TryParse is case-sensitive here and also accepts numeric text, so "1" yields
            // Acton.
            if (!Enum.TryParse(parseValueFromKey("SpectrographType", aLine), out SpectrographType type))
                throw new ElvoTraParseException("Expecting SpectrographType 'UHTS', 'Acton' or 'Fixed'");
            return type;
        }

        private class StartIndexWithCount
        {
            public readonly int StartIndex;
            public readonly int Count;

            public StartIndexWithCount(int first, int aCount)
            {
                StartIndex = first;
                Count = aCount;
            }
        }

        private static IEnumerable<StartIndexWithCount> calculateGratingIndices(List<string> aLines, int aNumGratings)
        {
            var indices = aLines.Select((x, i) => new { x, i }).Where(x => x.x.StartsWith("GratingIndex")).Select(x => x.i).ToList();
            // The header's grating count must equal the number of GratingIndex lines found. Too
            // many or too few both throw.
            if (indices.Count != aNumGratings)
                throw new ElvoTraParseException("Number of Gratings does not match the found GratingIndex Lines");

            var retVal = new List<StartIndexWithCount>();
            for (int i = 0; i < indices.Count; i++)
            {
                var gratingStart = indices[i];
                // Each block runs from its GratingIndex line to the line before the next one, and
                // the last block runs to the end of the list. Example: 12 lines with GratingIndex
                // at 0 and 7 give (start 0, count 7) and (start 7, count 5).
                var gratingEndInclusive = i < indices.Count - 1 ? indices[i + 1] - 1 : aLines.Count - 1;
                var count = gratingEndInclusive - gratingStart + 1;
                if (count == 0)
                    throw new ElvoTraParseException("No lines found for grating G" + (i + 1));
                var startAndCount = new StartIndexWithCount(gratingStart, count);
                retVal.Add(startAndCount);
            }
            return retVal;
        }

        private static GratingInfo parseGrating(List<string> aLines, SpectrographType aType, StartIndexWithCount aRange)
        {
            // GetRange returns a new list, so the RemoveAt calls in the block parsers consume this
            // copy and leave the shared list and the other blocks untouched.
            List<string> linesOfGrating = aLines.GetRange(aRange.StartIndex, aRange.Count);
            return parseGratingByType(aType, linesOfGrating);
        }

        private static GratingInfo parseGratingByType(SpectrographType aType, List<string> aLines)
        {
            // Every step removes the lines it has read from the front, so the next step always
            // finds its own first line at index 0.
            var gratingIndex = parseIntFromKeyOrThrow("GratingIndex", aLines[0]);
            aLines.RemoveAt(0);

            // Acton and UHTS blocks carry GroovesPerMM as their second line. Fixed blocks go
            // straight to their polynomial count.
            var groovesPerMM = getGroovesPerMM(aType, aLines);

            CalibrationResultConfigBase config = null;
            IEnumerable <PeakInfoFromCalibSpectrumUHTS> uhtsPeakInfos = null;
            switch (aType)
            {
                case SpectrographType.Acton:
                    config = parseActon(aLines);
                    break;
                case SpectrographType.Fixed:
                    config = parseFixedGrating(aLines);
                    break;
                case SpectrographType.UHTS:
                    uhtsPeakInfos = parseUHTS(aLines);
                    break;
                // Reached only by a numeric type value outside the enum, which getTypeOrThrow lets
                // through. It throws a plain Exception, not ElvoTraParseException.
                default:
                    throw new Exception("Unknown Spectrograph Type");
            }

            return new GratingInfo(gratingIndex, groovesPerMM, config, uhtsPeakInfos);
        }

        private static int? getGroovesPerMM(SpectrographType aType, List<string> aLines)
        {
            if (aType != SpectrographType.Fixed)
            {
                var groovesPerMM = parseIntFromKeyOrThrow("GroovesPerMM", aLines[0]);
                aLines.RemoveAt(0);
                return groovesPerMM;
            }
            return null;
        }

        private static IEnumerable<PeakInfoFromCalibSpectrumUHTS> parseUHTS(List<string> aLines)
        {
            // Expected UHTS layout: NumberOfEmissionWavelengths n, n emission lines,
            // NumberOfPeakInfos m, then m peak lines. The emission parser removes its count line
            // and entries, so the peak count line is at index 0 afterwards.
            var emissionLineInfos = parseEmissionLineInfos(aLines);
            return parsePeakInfos(aLines, emissionLineInfos);
        }

        private static IEnumerable<EmissionLineInfoUHTS> parseEmissionLineInfos(List<string> aLines)
        {
            var numEmissionLineInfos = parseIntFromKeyOrThrow("NumberOfEmissionWavelengths", aLines[0]);
            // The count line plus n entries must remain. With n = 3, at least 4 lines are needed.
            if (aLines.Count < numEmissionLineInfos + 1)
                throw new ElvoTraParseException("Missing lines for UHTS Emission Line Infos");

            var emissionLineLines = aLines.GetRange(1, numEmissionLineInfos);
            var retVal = parseEmissionLineStrings(emissionLineLines);

            aLines.RemoveRange(0, numEmissionLineInfos + 1);
            return retVal;
        }

        private static IEnumerable<EmissionLineInfoUHTS> parseEmissionLineStrings(List<string> aEmissionLineStrings)
        {
            var retVal = new List<EmissionLineInfoUHTS>();
            foreach (var emissionLineString in aEmissionLineStrings)
            {
                // Three columns per emission line: wavelength, the fix-pixel-shift flag and the
                // focal length group index, for example "500.5\tTrue\t1".
                var parts = emissionLineString.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3)
                    throw new ElvoTraParseException("Expecting emission line with 3 values: " + emissionLineString);

                var lambda = parseDoubleOrThrow(parts[0], "Emission Line Wavelength");
                var fixedZero = parseBoolOrThrow(parts[1], "Emission Line Fix Pixel Shift to Zero");
                var focalLengthGroupIndex = parseIntOrThrow(parts[2], "Emission Line Foal Length Group Index");

                // The ID is "ID" plus the wavelength in invariant culture, so 500.5 gives
                // "ID500.5". Duplicate wavelengths produce duplicate IDs.
                var calibInfo = new EmissionLineInfoUHTS("ID" + lambda.ToString(CultureInfo.InvariantCulture), new Wavelength(lambda), 2, true, true, fixedZero, focalLengthGroupIndex, null);
                retVal.Add(calibInfo);
            }
            return retVal;
        }

        private static IEnumerable<PeakInfoFromCalibSpectrumUHTS> parsePeakInfos(List<string> aLines, IEnumerable<EmissionLineInfoUHTS> aEmissionLineInfos)
        {
            var numPeakInfos = parseIntFromKeyOrThrow("NumberOfPeakInfos", aLines[0]);
            // Requires the count line plus m entries. Any lines after those m entries are not
            // read.
            if (aLines.Count < numPeakInfos + 1)
                throw new ElvoTraParseException("Missing lines for UHTS Peak Infos");

            var linesDescribingPeakInfos = aLines.GetRange(1, numPeakInfos);
            return parsePeakInfoStrings(linesDescribingPeakInfos, aEmissionLineInfos);
        }

        private static IEnumerable<PeakInfoFromCalibSpectrumUHTS> parsePeakInfoStrings(List<string> aPeakInfoStrings, IEnumerable<EmissionLineInfoUHTS> aEmissionLineInfos)
        {
            var retVal = new List<PeakInfoFromCalibSpectrumUHTS>();
            foreach (var peakInfoString in aPeakInfoStrings)
            {
                // Three columns per peak line: motor steps, emission wavelength and the peak's
                // pixel position.
                var parts = peakInfoString.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3)
                    throw new ElvoTraParseException("Expecting peak info with 3 values: " + peakInfoString);

                var steps = parseIntOrThrow(parts[0], "Peak Info Steps");
                var emLineWavelength = parseDoubleOrThrow(parts[1], "Peak Info Wavelength");
                var peakPosition = parseDoubleOrThrow(parts[2], "Peak Info Pixel Position");

                // Each peak must refer to an emission line listed earlier in the same block. The
                // parsed doubles are compared for exact equality, so "500.50" matches "500.5" but
                // "500.51" does not.
                var emLine = aEmissionLineInfos.FirstOrNull(x => x.Wavelength.Value == emLineWavelength);
                if (emLine == null)
                    throw new ElvoTraParseException("No Emission Line info found for wavelength \"" + emLineWavelength + "\"");

                // The emission wavelength becomes the motor position's wavelength, paired with the
                // step count from the same line.
                UHTSSpectrographPosition motorPos = new UHTSSpectrographPosition(new Wavelength(emLineWavelength), steps);
                var peakInfo = new DetectedPeakInfo(peakPosition, 2, 1000, 100);
                var peakInfoCombined = new PeakInfoFromCalibSpectrumUHTS(emLine, motorPos, peakInfo, peakPosition);
                retVal.Add(peakInfoCombined);
            }
            return retVal;
        }

        private static CalibrationResultConfigBase parseFixedGrating(List<string> aLines)
        {
            // Fixed layout after GratingIndex: PolynomNumValues n, then exactly n coefficient
            // lines. With n = 3 the remaining list must hold exactly 4 lines.
            var polynomNum = parseIntFromKeyOrThrow("PolynomNumValues", aLines[0]);
            if (aLines.Count != polynomNum + 1)
                throw new ElvoTraParseException("Number of lines not correct for Fixed Infos");

            var polynom = new List<double>();
            for (int i = 0; i < polynomNum; i++)
            {
                // Coefficient i is read from line i + 1, so the order of the lines, not their key
                // text, sets the coefficient order.
                var value = parseDoubleFromKeyOrThrow("Polynom" + i, aLines[i + 1]);
                polynom.Add(value);
            }

            return new FixedGratingCalibrationResultConfig() { PolynomValues = polynom };
        }

        private static CalibrationResultConfigBase parseActon(List<string> aLines)
        {
            // After GratingIndex and GroovesPerMM, an Acton block must have exactly four lines, in
            // the order CenterPixel, GammaRad, DeltaRad, FocalLengthMM.
            if (aLines.Count != 4)
                throw new ElvoTraParseException("Number of lines not correct for Acton Infos");

            var centerPixel = parseDoubleFromKeyOrThrow("CenterPixel", aLines[0]);
            var gamma = parseDoubleFromKeyOrThrow("GammaRad", aLines[1]);
            var delta = parseDoubleFromKeyOrThrow("DeltaRad", aLines[2]);
            var focalLength = parseDoubleFromKeyOrThrow("FocalLengthMM", aLines[3]);

            // The nested initializer without new sets properties on the CzernyTurnerResult
            // instance the new config already holds. It does not assign a new object.
            return new ActonSpectrographCalibrationResultConfig() { CzernyTurnerResult = { CenterPixel = centerPixel, GammaRad = gamma, DeltaRad = delta, FocalLengthMM = focalLength, } };
        }

        private static double parseDoubleFromKeyOrThrow(string aKey, string aLine)
        {
            // Keyed parsers take the second column of the line. aKey is never compared with the
            // first column and appears only in the error message.
            var valueString = parseValueFromKey(aKey, aLine);
            var result = valueString.TryParseDoubleInvariant();
            if (!result.HasValue)
                throw new ElvoTraParseException("Expecting double \"" + aKey + "\", Line: " + aLine);
            return result.Value;
        }

        private static double parseDoubleOrThrow(string aString, string aErrorMessage)
        {
            var result = aString.TryParseDoubleInvariant();
            if (!result.HasValue)
                throw new ElvoTraParseException("Expecting double \"" + aErrorMessage + "\", String: " + aString);
            return result.Value;
        }

        private static bool parseBoolOrThrow(string aString, string aErrorMessage)
        {
            // bool.TryParse accepts only the words true and false, in any letter case, so "1" or
            // "yes" throws.
            var success = bool.TryParse(aString, out bool result);
            if (!success)
                throw new ElvoTraParseException("Expecting bool \"" + aErrorMessage + "\", String: " + aString);
            return result;
        }

        private static int parseIntOrThrow(string aString, string aErrorMessage)
        {
            // int.TryParse without a culture argument uses the current culture.
            var success = int.TryParse(aString, out int result);
            if (!success)
                throw new ElvoTraParseException("Expecting integer \"" + aErrorMessage + "\", String: " + aString);
            return result;
        }

        private static int parseIntFromKeyOrThrow(string aKey, string aLine)
        {
            var valueString = parseValueFromKey(aKey, aLine);
            var success = int.TryParse(valueString, out int result);
            if (!success)
                throw new ElvoTraParseException("Expecting integer \"" + aKey + "\", Line: " + aLine);
            return result;
        }


        private static string parseValueFromKey(string aKey, string aLine)
        {
            // A valid line has exactly two non-empty columns, so "Key\t\t5" yields "5". A missing
            // value, a whitespace-only value or a third column throws.
            var parts = aLine.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || string.IsNullOrWhiteSpace(parts[1]))
                throw new ElvoTraParseException("Expecting key-value pair for key \"" + aKey + "\", Line: " + aLine);

            return parts[1];
        }
    }
}
