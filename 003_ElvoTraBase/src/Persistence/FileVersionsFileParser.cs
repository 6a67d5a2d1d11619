/*
 * Extracts control program versions and a Windows bitness label from a text listing of file
 * versions. The label is "64-bit" when any line mentions "program files (x86)" and "32-bit"
 * otherwise. Each line mentioning "witeccontrol.exe" is followed by a line whose text after the
 * prefix length becomes a version, with duplicates removed through a HashSet. Errors are added to
 * the caller's list instead of thrown, and whatever was gathered before the error is still
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ElvoTra.Base.Persistence
{
    public class FileVersionsFileParser
    {
        // aExceptionMessages: Output
        public static ElvoTraControlVersionsAndBits GetElvoTraControlVersionsAndBits(string aFileVersionsFileName, List<string> aExceptionMessages)
        {
            HashSet<string> elvotraVersions = new HashSet<string>();
            string windowsBits = null;
            // A null file name returns an empty list and a null bit string, without logging and
            // without touching the message list.
            if (aFileVersionsFileName == null)
                return new ElvoTraControlVersionsAndBits(elvotraVersions.ToList(), windowsBits);

            Logger.Log("File Versions File: " + aFileVersionsFileName, LogLevel.Info);
            try
            {
                string[] aLines = File.ReadAllLines(aFileVersionsFileName);

                // If ReadAllLines throws, this line is never reached and the returned bit string
                // stays null.
                windowsBits = "32-bit";
                if (aLines.Any(aLine => aLine.ContainsIgnoreCase("program files (x86)")))
                    windowsBits = "64-bit";

                for (int i = 0; i < aLines.Length; i++)
                {
                    if (aLines[i].ContainsIgnoreCase("witeccontrol.exe") && aLines.Length > i + 1)
                    {
                        string data = aLines[i + 1];
                        if (!data.ContainsIgnoreCase("could not get") && !data.ContainsIgnoreCase("file does not exist"))
                        {
                            string prefix = "File Version: ";
                            // The prefix is skipped by length, not checked: "File Version: 1.2.3"
                            // gives "1.2.3". A line shorter than 14 characters throws here, and
                            // the catch turns that into a message while keeping the bitness and
                            // versions found so far.
                            string fileVersion = data.Substring(prefix.Length);
                            if (!string.IsNullOrWhiteSpace(fileVersion))
                                elvotraVersions.Add(fileVersion);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                aExceptionMessages.Add(
                    "Error parsing FileVersions File: " + e.Message +
                    "\nFileName: \"" + aFileVersionsFileName + "\"\n" + e.ToString());
            }
            return new ElvoTraControlVersionsAndBits(elvotraVersions.ToList(), windowsBits);
        }

        public class ElvoTraControlVersionsAndBits
        {
            public ElvoTraControlVersionsAndBits(List<string> aElvoTraControlVersions, string aBitStringOrNull)
            {
                // The version list must not be null, but the bit string may be.
                ElvoTraControlVersions = aElvoTraControlVersions ?? throw new ArgumentNullException();
                BitStringOrNull = aBitStringOrNull;
            }
            public List<string> ElvoTraControlVersions { get; }
            public string BitStringOrNull { get; }
        }
    }
}
