/*
 * Parses a JCAMP-style text file into one spectrum per block that ends in ##END=. A single loop
 * switches between two modes. Header mode collects ##KEY=VALUE pairs into a dictionary. Data mode
 * starts at ##XYDATA= or ##XYPOINTS= and expands each data line into X/Y points, using the step
 * derived from that header. At ##END= the block is checked against NPOINTS, X is converted to
 * nanometers with the configured excitation wavelength, and the state is reset for the next block.
 * Points of a block that is never closed by ##END= are dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    internal class JCAMPImporter
    {
        /// <summary>
        /// Returns an empty array when no block reaches ##END=. Format errors throw
        /// ElvoTraParseException; errors found on a line carry the line text and its number.
        /// </summary>
        internal static ImportedSpectrum[] Import(string aFileName)
        {
            // Read once, so the same excitation wavelength drives the unit conversion and is
            // stored on every spectrum of the file.
            var excitationWavelength = SpectrumImportOptionsConfig.Instance.ExcitationWavelength;

            var lines = File.ReadAllLines(aFileName);
            var specs = new List<ImportedSpectrum>();

            // Default values
            var caption = aFileName;
            var headerDict = new Dictionary<string, string>();
            var xUnit = SpectralUnit.Wavenumber;
            
            // These defaults never reach a data line. Data mode is entered only through the
            // ##XYDATA/##XYPOINTS branch, which first overwrites the factors, step and point count
            // from the header.
            double xFactor = 1;
            double yFactor = 1;

            double firstX = 1;
            double xStep = 1;

            var numPoints = 4;

            var xDataList = new List<double>();
            var yDataList = new List<float>();

            var hasHeader = true; // expecting ##-Header or ##XYDATA=(XY..XY)
            
            // 1-based count of physical lines, blank ones included, so messages point at the real
            // file line.
            var aLineNumber = 0;
            foreach (var aLine in lines)
            {
                aLineNumber++;
                if (string.IsNullOrWhiteSpace(aLine))
                {
                    continue;
                }

                // In header mode, lines that do not start with ## are silently ignored.
                if (hasHeader)
                {
                    // The start line itself is not stored. Every required header must already have
                    // appeared; a missing or unparsable one throws without line information.
                    if (aLine.StartsWith("##XYDATA=") || aLine.StartsWith("##XYPOINTS="))
                    {
                        xUnit = getXUnitFromHeader(headerDict);
                        xFactor = parseDouble(headerDict, "XFACTOR");
                        yFactor = parseDouble(headerDict, "YFACTOR");
                        // FIRSTY is parsed only so that a missing or malformed value fails; the
                        // result is discarded.
                        parseDouble(headerDict, "FIRSTY");
                        firstX = parseDouble(headerDict, "FIRSTX");
                        var lastX = parseDouble(headerDict, "LASTX");
                        numPoints = parseInt(headerDict, "NPOINTS");
                        if (numPoints < 4)
                        {
                            throw ElvoTraParseException.Format("Number of points must be >= 4", aLine, aLineNumber);
                        }
                        // Gap between neighbouring Y values on one line. Example: FIRSTX 400,
                        // LASTX 4000 and NPOINTS 3601 give (4000 - 400) / 3600 = 1.
                        xStep = (lastX - firstX) / (numPoints - 1);
                        hasHeader = false;
                    }

                    else if (aLine.StartsWith("##")) // Is a Header Line
                    {
                        // Only the first '=' splits, so values may contain '='. A line with
                        // nothing after '=' yields one part and is skipped. A repeated key keeps
                        // its last value.
                        var splitHeaderLine = aLine.Substring(2).Split(new char[] {'='}, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (splitHeaderLine.Length == 2)
                        {
                            headerDict[splitHeaderLine[0].Trim()] = splitHeaderLine[1].Trim();
                        }
                    }
                }
                else
                {
                    if (aLine.StartsWith("##END="))
                    {
                        // All data lines of the block together must yield exactly NPOINTS Y
                        // values; one extra or missing value anywhere throws here.
                        if (xDataList.Count != numPoints)
                        {
                            throw ElvoTraParseException.Format($"Expected # of Points \"{numPoints}\", read points: \"{xDataList.Count}\"", aLine, aLineNumber);
                        }

                        var xData = SpectralUnitConverter.ConvertToNM(xDataList.ToArray(), xUnit, excitationWavelength);
                        var yData = yDataList.ToArray();

                        EquidistantDataHelper.ThrowParseExceptionIfEquidistantNotPossible(yData, xData, excitationWavelength);

                        // A TITLE in this block's header replaces the caption, which starts as the
                        // file path passed in.
                        if (headerDict.ContainsKey("TITLE"))
                        {
                            caption = headerDict["TITLE"];
                        }

                        var importedSpec = new ImportedSpectrum(caption, yData, xData, excitationWavelength, new Dictionary<string, object>());
                        specs.Add(importedSpec);

                        // Clearing the header dictionary makes the next block supply its own
                        // required headers before its data.
                        xDataList.Clear();
                        yDataList.Clear();
                        headerDict.Clear();
                        hasHeader = true;
                    }
                    else // Is a Data Line
                    {
                        // Tokens are split on spaces, commas and sign characters, so packed lines
                        // such as "400+10-12" are read correctly.
                        var aDataLine = splitDataLine(aLine);

                        if (aDataLine.Length < 2)
                        {
                            throw ElvoTraParseException.Format($"Expecting <xnumber> <ynumber1> <ynumber2> ... <ynumberN>", aLine, aLineNumber);
                        }

                        var aDataLineTrimmed = aDataLine.Select(x => x.Trim()).ToArray();

                        var aFirstStr = aDataLineTrimmed[0];
                        var aX = aFirstStr.TryParseDoubleInvariant();
                        if (aX == null)
                        {
                            throw ElvoTraParseException.Format($"Could not convert X number: \"{aFirstStr}\"", aLine, aLineNumber);
                        }
                        
                        var aXVal = aX.Value;
                        // X is scaled by XFACTOR, while xStep comes from FIRSTX and LASTX as
                        // written in the header.
                        aXVal *= xFactor;

                        var aYData = aDataLineTrimmed.Skip(1).Select((string x) =>
                        {
                            var aF = x.TryParseFloatInvariant();
                            if (aF == null)
                            {
                                throw ElvoTraParseException.Format($"Could not convert Y number: \"{x}\"", aLine, aLineNumber);
                            }

                            return (float) (aF * yFactor);
                        }).ToArray();

                        // Each Y on the line gets its own X. Example: with xFactor 1 and xStep 1,
                        // the line "400 10 12 14" adds (400,10), (401,12) and (402,14), each Y
                        // already multiplied by YFACTOR.
                        for (var k = 0; k < aYData.Length; k++)
                        {
                            var xValue = aXVal + xStep * k;
                            xDataList.Add(xValue);
                            yDataList.Add(aYData[k]);
                        }
                    }
                }
            }

            return specs.ToArray();
        }

        /// <summary>
        /// Protects exponent signs while turning other signs into separators. Example:
        /// "400+10-12+1.5e-3" becomes "400 10 -12 1.5E-3" and splits into four tokens.
        /// </summary>
        private static string[] splitDataLine(string aLine)
        {
            aLine = aLine.Replace("e", "E");
            aLine = aLine.Replace("E+", "EPLUS");
            aLine = aLine.Replace("E-", "EMINUS");
            aLine = aLine.Replace("+", " ");
            aLine = aLine.Replace("-", " -");
            aLine = aLine.Replace("EPLUS", "E+");
            aLine = aLine.Replace("EMINUS", "E-");

            return aLine.Split(new[] {" ", ","}, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// XUNITS must match "1/cm" or "nanometers" through EqualsIgnoreCase. Any other text
        /// throws, and so does a missing key.
        /// </summary>
        private static SpectralUnit getXUnitFromHeader(Dictionary<string, string> aHeaderDict)
        {
            var xUnitsStr = readString(aHeaderDict, "XUNITS");

            if (xUnitsStr.EqualsIgnoreCase("1/cm"))
            {
                return SpectralUnit.Wavenumber;
            }

            if (xUnitsStr.EqualsIgnoreCase("nanometers"))
            {
                return SpectralUnit.NM;
            }

            throw new ElvoTraParseException($"Header \"XUNITS\" defines unknown unit \"{xUnitsStr}\"\nExpecting \"1/CM\" or \"NANOMETERS\"");
        }

        private static string readString(Dictionary<string, string> aHeaderDict, string aKey)
        {
            var str = aHeaderDict.GetValueOrNull(aKey);
            if (str != null)
            {
                return str;
            }
            throw new ElvoTraParseException($"Required field \"##{aKey}\" was not found in header");
        }

        /// <summary>
        /// The value must be present and parse with TryParseDoubleInvariant. Otherwise it throws
        /// with the key named in the message.
        /// </summary>
        private static double parseDouble(Dictionary<string, string> aHeaderDict, string aKey)
        {
            var str = aHeaderDict.GetValueOrNull(aKey);
            if (str != null)
            {
                var aD = str.TryParseDoubleInvariant();
                if (aD == null)
                {
                    throw new ElvoTraParseException($"Could not convert number of header \"##{aKey}\": {str}");
                }

                return aD.Value;
            }
            throw new ElvoTraParseException($"Required field \"##{aKey}\" was not found in header");
        }
        
        /// <summary>
        /// NumberStyles.Integer under the invariant culture allows a sign and surrounding
        /// whitespace, but no decimal point, so "3601.0" throws.
        /// </summary>
        private static int parseInt(Dictionary<string, string> aHeaderDict, string aKey)
        {
            var str = aHeaderDict.GetValueOrNull(aKey);
            if (str != null)
            {
                if (!int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out var aI))
                {
                    throw new ElvoTraParseException($"Could not convert number of header \"##{aKey}\": {str}");
                }

                return aI;
            }
            throw new ElvoTraParseException($"Required field \"##{aKey}\" was not found in header");
        }
    }
}
