/*
 * Splits one text file into separate spectrum strings, one per "[SpectrumHeader]" line, and
 * prefixes each with a fixed header line. Lines before the first marker are dropped, and a file
 * with no marker gives an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    public static class ElvoTraASCIIFileSplitter
    {
        public static List<string> SplitSpectraFromFile(string aFileName)
        {
            StringBuilder spectraStringBuilder = null;
            List<string> importedSpectraList = new List<string>();
            var lineArray = File.ReadAllLines(aFileName);
            bool spectrumHeaderSection = false;

            for (int i = 0; i < lineArray.Length; i++)
            {
                var currentLine = lineArray[i];
                if (currentLine == "[SpectrumHeader]")
                {
                    spectrumHeaderSection = true;
                    if (spectraStringBuilder != null)
                        importedSpectraList.Add(spectraStringBuilder.ToString());

                    // Starting a new builder first flushes the previous spectrum, so each chunk
                    // runs from its marker to the next marker or to the end of the file. The
                    // marker line itself is appended below.
                    spectraStringBuilder = new StringBuilder("[ELVOTRA_TRUEMATCH_ASCII_HEADER]" + "\n");
                }

                if (spectrumHeaderSection)
                    spectraStringBuilder.AppendLine(currentLine);
            }

            if (spectraStringBuilder != null)
                importedSpectraList.Add(spectraStringBuilder.ToString()); //add last spectrum

            return importedSpectraList;
        }
    }
}
