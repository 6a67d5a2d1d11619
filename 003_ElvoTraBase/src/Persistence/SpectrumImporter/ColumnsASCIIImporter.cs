/*
 * Reads a delimited text file of numeric columns and returns one spectrum for each Y column. Every
 * non-blank line holds an X value and then one or more Y values. The first data line sets how many
 * Y columns there are, and later lines append to those same lists. After parsing, at least four
 * points are required, and X may be converted from wavenumbers. Each Y column is then checked and
 * wrapped with the shared X axis.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    public static class ColumnsASCIIImporter
    {
        /// <summary>
        /// Fields are split on tab, semicolon or comma, and empty fields are dropped, so "1;;2"
        /// gives two fields. A value written with a decimal comma, such as 1,5, becomes two
        /// separate fields.
        /// </summary>
        private static readonly char[] separators = new char[] { '\t', ';', ',' };

        public static ImportedSpectrum[] Import(string aFileName)
        {
            var text = File.ReadAllLines(aFileName);

            var xData = new List<double>();
            var listOfYData = new List<List<float>>();
            int line = 0;
            foreach (var originalLineString in text)
            {
                // The counter is incremented before the blank-line check, so the line number in a
                // parse error matches the file, blank lines included.
                ++line;
                var lineString = originalLineString;
                if (!String.IsNullOrWhiteSpace(lineString))
                {
                    var splitted = lineString.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                    if (splitted.Length < 2)
                    {
                        throw ElvoTraParseException.Format("Expecting <xnumber> <ynumber> [ynumber2 ... ynumberN]", originalLineString, line);
                    }

                    var x = splitted[0].TryParseDoubleInvariant();
                    if(!x.HasValue)
                    {
                        throw ElvoTraParseException.Format("Could not convert Xnumber", originalLineString, line);
                    }

                    var ySplitted = splitted.Skip(1).ToArray();
                    int listIndex = 0;
                    foreach (var yString in ySplitted)
                    {
                        List<float> y;
                        // A new Y column can only be created while xData is still empty, that is,
                        // on the first data line. Example: a first line "400;1;2" creates two
                        // columns, so a later line "401;1;2;3" throws at its third Y value.
                        if (listIndex > listOfYData.Count - 1)
                        {
                            if(xData.Any())
                            {
                                throw ElvoTraParseException.Format("All lines must have the same number of Y Values", originalLineString, line);
                            }
                            y = new List<float>();
                            listOfYData.Add(y);
                        }
                        else
                        {
                            y = listOfYData[listIndex];
                        }

                        var yvalue = yString.TryParseFloatInvariant();
                        if(!yvalue.HasValue)
                        {
                            throw ElvoTraParseException.Format("Could not convert Ynumber \"" + yString + "\"", originalLineString, line);
                        }
                        y.Add(yvalue.Value);

                        ++listIndex;
                    }

                    // X is stored only after every Y value on the line has parsed, which keeps
                    // xData empty for the whole first line.
                    xData.Add(x.Value);
                }
            }

            if (xData.Count < 4)
            {
                throw new ElvoTraParseException("At least 4 Data Points are required");
            }

            var factor = SpectrumImportOptionsConfig.Instance.ExcitationWavelength;

            var cmXData = xData.ToArray(); ;
            // In wavenumber mode each X is converted with the excitation wavelength as the second
            // argument; otherwise X is used as read.
            if (SpectrumImportOptionsConfig.Instance.Unit == SpectrumImportUnit.Wavenumbers)
            {
                cmXData = cmXData.Select(x => WavenumberConverter.WavenumberToNanometer(x, factor)).ToArray();
            }

            var outList = new List<ImportedSpectrum>();
            var name = Path.GetFileNameWithoutExtension(aFileName);
            foreach (var yData in listOfYData)
            {
                var y = yData.ToArray();
                // A later line with fewer Y values than the first leaves its column shorter than
                // X, and this comparison is where that is caught.
                if(y.Length != cmXData.Length)
                {
                    throw new System.Exception("aYData.Length != aXData.Length");
                }

                var specName = name;
                // With several Y columns, each name gets a 1-based suffix in column order, e.g.
                // "sample 1" and "sample 2" for sample.txt. A single column keeps the bare file
                // name.
                if(listOfYData.Count > 1)
                {
                    specName += " " + (outList.Count + 1);
                }

                EquidistantDataHelper.ThrowParseExceptionIfEquidistantNotPossible(y, cmXData, factor);

                var spec = new ImportedSpectrum(specName, y, cmXData, factor, new Dictionary<string, object>());
                outList.Add(spec);
            }

            return outList.ToArray();
        }
    }
}
