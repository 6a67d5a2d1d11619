/*
 * Reads a single RRUFF-style Raman text file made of ## header lines followed by one "x, y" pair
 * per line, stopping at ##END=. X values are Raman shifts. They are converted to nanometers with a
 * laser wavelength taken from the file name, not from the file contents. After the equidistance
 * check, the NAMES header becomes the caption and every other header is passed on under a
 * normalized key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    public static class RRUFFImporter
    {
        /// <summary>
        /// The file name is validated before the file is opened, so a badly named file throws
        /// without being read.
        /// </summary>
        public static ImportedSpectrum Import(string aFileName)
        {
            var aLaserWavelength = getLaserWavelengthFromFileName(aFileName);

            var lines = File.ReadAllLines(aFileName);
            var caption = aFileName;
            var headerDict = new Dictionary<string, string>();
            var xDataList = new List<double>();
            var yDataList = new List<float>();

            var hasHeader = true; // expecting ##-Header
            var lineNumber = 0;
            foreach (var aLine in lines)
            {
                lineNumber++;
                if (string.IsNullOrWhiteSpace(aLine))
                {
                    continue;
                }

                if (aLine.StartsWith("##"))
                {
                    // Reading stops here, and anything after this line is ignored. A file without
                    // ##END= is read to its end.
                    if (aLine.StartsWith("##END="))
                    {
                        break;
                    }

                    // Once a data line has been seen, any further ## line other than ##END= is an
                    // error.
                    if (!hasHeader)
                    {
                        throw ElvoTraParseException.Format("Expecting Numbers", aLine, lineNumber);
                    }

                    var splitHeaderLine = aLine.Substring(2).Split(new[] {'='}, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (splitHeaderLine.Length == 2)
                    {
                        // Key and value are stored untrimmed, so "##NAMES = x" lands under "NAMES
                        // " and does not set the caption.
                        headerDict[splitHeaderLine[0]] = splitHeaderLine[1];
                    }
                }
                else
                {
                    hasHeader = false;
                    var splitLine = aLine.Split(new[] {','});
                    // Exactly one comma is allowed. A third column, or a pair separated only by
                    // tab or space, throws.
                    if (splitLine.Length != 2)
                    {
                        throw ElvoTraParseException.Format("Expecting <xnumber>, <ynumber>", aLine, lineNumber);
                    }

                    var aXStr = splitLine[0].Trim();
                    var aYStr = splitLine[1].Trim();
                    var x = aXStr.TryParseDoubleInvariant();
                    var y = aYStr.TryParseFloatInvariant();
                    if (x == null || y == null)
                    {
                        throw ElvoTraParseException.Format("Could not convert numbers", aLine, lineNumber);
                    }

                    // Each X is converted on its own, using the laser wavelength taken from the
                    // file name.
                    var xValue = WavenumberConverter.WavenumberToNanometer(x.Value, aLaserWavelength);
                    
                    xDataList.Add(xValue);
                    yDataList.Add(y.Value);
                }
            }

            var xData = xDataList.ToArray();
            var yData = yDataList.ToArray();
            
            EquidistantDataHelper.ThrowParseExceptionIfEquidistantNotPossible(yData, xData, aLaserWavelength);

            var parsedHeaders = new Dictionary<string, object>();

            foreach (var aKvp in headerDict)
            {
                if (aKvp.Key == "NAMES")
                {
                    caption = aKvp.Value;
                }
                else
                {
                    var aKey = aKvp.Key;
                    // Example: "IDEAL CHEMISTRY" becomes "Ideal Chemistry" and then
                    // "Ideal_Chemistry"; RRUFFID keeps its case.
                    if (aKey != "RRUFFID")
                    {
                        aKey = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(aKey.ToLowerInvariant());
                    }
                    aKey = aKey.Replace(" ", "_");
                    parsedHeaders[aKey] = aKvp.Value;
                }
            }

            return new ImportedSpectrum(caption, yData, xData, aLaserWavelength, parsedHeaders);
        }

        /// <summary>
        /// Example: "Name__Id__Method__532_nm.txt" splits into four parts, and the fourth part
        /// loses "_nm" and parses as 532. Parts beyond the fourth are ignored.
        /// </summary>
        private static double getLaserWavelengthFromFileName(string aFileName)
        {
            var aFileNameNoExt = Path.GetFileNameWithoutExtension(aFileName);
            var splitted = aFileNameNoExt.Split(new[] {"__"}, StringSplitOptions.None);

            var fileStructureStr = "\"NAME__RRUFFID__METHOD__LASERWAVELENGTH\"";

            if (splitted.Length < 4)
            {
                throw new ElvoTraParseException("FileName does not contain enough infos:\n" + aFileNameNoExt + "\nMust be " + fileStructureStr);
            }

            var laserWavelengthStr = splitted[3].Replace("_nm", "");

            var maybeLaser = laserWavelengthStr.TryParseDoubleInvariant();

            if (maybeLaser is null)
            {
                throw new ElvoTraParseException("Could not convert laser wavelength from file name: \"" + laserWavelengthStr + "\"\nExpected File Name Structure: " + fileStructureStr);
            }

            // Rejects zero and negative values, such as a fourth part of "0_nm".
            if (maybeLaser < 1)
            {
                throw new ElvoTraParseException("Laser Wavelength parsed from file name is too small: " + maybeLaser.Value.ToStringInvariant(null));
            }

            return maybeLaser.Value;
        }
    }
}
