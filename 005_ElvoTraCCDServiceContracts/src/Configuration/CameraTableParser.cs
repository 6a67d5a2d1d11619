/*
 * Parses a semicolon-separated camera table into mode entries grouped by CCD type number and wraps
 * the group for one type in a CCDModeEntryProvider. The load methods read a whole file, from a
 * vendor-specific path or a given name, and pass its text to CreateCCDModeEntryProvider, which
 * parses the rows and then picks the requested type. The first line supplies headers; the first
 * four columns are fixed (type number, tasks, display name, default tasks) and each further column
 * names a mode whose value comes from the same column of each row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.CCDService.Contracts.Configuration {
    public class CameraTableParser {
        /// <summary>
        /// These are public static fields, so changing one affects every later parse.
        /// </summary>
        public static char Delimiter = ';';
        public static char TaskAndDefaultDelimiter = ' ';
        public static int NumStaticColumns = 4;

        public static CCDModeEntryProvider LoadReadOutModes(int aElvoTraCCDTypeNumber, string aCCDVendor) {
            var fileName = ElvoTraDirectories.Instance.Service.Spectroscopy.GetReadOutModesFileByVendor(aCCDVendor);
            var tableContent = File.ReadAllText(fileName);
            return CreateCCDModeEntryProvider(aElvoTraCCDTypeNumber, tableContent);
        }

        public static CCDModeEntryProvider LoadBinningModes(int aElvoTraCCDTypeNumber, string aCCDVendor) {
            var fileName = ElvoTraDirectories.Instance.Service.Spectroscopy.GetBinningModesFileByVendor(aCCDVendor);
            var tableContent = File.ReadAllText(fileName);
            return CreateCCDModeEntryProvider(aElvoTraCCDTypeNumber, tableContent);
        }

        public static CCDModeEntryProvider LoadEntriesFromFile(int aElvoTraCCDTypeNumber, string aFileName) {
            var tableContent = File.ReadAllText(aFileName);
            return CreateCCDModeEntryProvider(aElvoTraCCDTypeNumber, tableContent);
        }

        public static CCDModeEntryProvider CreateCCDModeEntryProvider(int aElvoTraCCDTypeNumber, string aTableContent) {
            // The whole table is parsed before one type is picked, so an error in any row throws
            // whatever type is asked for; a missing type leaves entries null and leads to
            // UnknownElvoTraCCDTypeNumberException.
            parseLines(aTableContent.SplitNewLine()).TryGetValue(aElvoTraCCDTypeNumber, out var entries);
            if (entries != null) {
                return new CCDModeEntryProvider(entries);
            }
            throw new UnknownElvoTraCCDTypeNumberException("ElvoTraCCDTypeNumber " + aElvoTraCCDTypeNumber + " not found in table");
        }

        private static Dictionary<int, List<CCDModeEntry>> parseLines(IEnumerable<string> aLines) {

            // First() throws if the text has no lines at all; headers are trimmed so padding
            // around delimiters does not reach mode names.
            var headers = aLines.First() // first line are the headers
                .Split(Delimiter)
                .Select(x => x.Trim());

            var staticHeaders = headers.Take(NumStaticColumns).ToList();
            var customHeaders = headers.Skip(NumStaticColumns).ToList(); // ReadOutModes / BinningModes

            var rows = aLines.Skip(1).ToList(); // remove headers
            var result = new Dictionary<int, List<CCDModeEntry>>();
            var currentLineNumber = 1;
            // Example with headers "Nr;Tasks;Name;Default;Speed;Gain": the row "3;Image
            // SingleSpectrum;Fast;Image;1;" yields two entries under type 3, Image marked default
            // and SingleSpectrum not, each with the pairs [Speed = 1] because the empty Gain cell
            // is dropped. Rows for the same type accumulate.
            foreach (var line in rows) {
                if (string.IsNullOrWhiteSpace(line)) {
                    continue;
                }

                try {
                    var values = line.Split(Delimiter);
                    var entries = getCCDModeEntriesFromStringValues(values, customHeaders);
                    var elvotraCCDTypeNr = parseElvoTraCCDHardwareNumber(values[0]);
                    getOrCreateListForHardwareNumber(result, elvotraCCDTypeNr).AddRange(entries);
                    currentLineNumber++;
                } catch (Exception e) {
                    throw new TableParseException("Error in line " + currentLineNumber + ": " + e.Message, e);
                }
            }
            return result;
        }

        /// <summary>
        /// Stores a new empty list on the first sight of a type number, so later rows append to
        /// that same list.
        /// </summary>
        private static List<CCDModeEntry> getOrCreateListForHardwareNumber(Dictionary<int, List<CCDModeEntry>> aDictionary, int aElvoTraCCDHardwareNumber) {
            aDictionary.TryGetValue(aElvoTraCCDHardwareNumber, out var list);
            if (list == null) {
                list = new List<CCDModeEntry>();
                aDictionary[aElvoTraCCDHardwareNumber] = list;
            }
            return list;
        }

        private static int parseElvoTraCCDHardwareNumber(string aStringToParse) {
            var trimmed = aStringToParse.Trim();
            try {
                // Any int.Parse failure, such as an empty cell or a number out of range, becomes a
                // TableParseException quoting the trimmed cell.
                return int.Parse(trimmed);
            } catch {
                throw new TableParseException("Could not parse ElvoTraCCDHardwareNumber: \"" + trimmed + "\"");
            }
        }

        private static List<CCDModeEntry> getCCDModeEntriesFromStringValues(string[] aStringValues, List<string> aCustomHeaders) {

            var tasks = parseTasksFromStringEntry(aStringValues[1]);
            var displayName = aStringValues[2].Trim();
            var defaultTasks = parseTasksFromStringEntry(aStringValues[3]);
            var customValueStrings = aStringValues.Skip(NumStaticColumns).ToList(); // ReadOutModes / BinningModes
            var modeAndValues = parseModeAndValues(aCustomHeaders, customValueStrings);

            var result = new List<CCDModeEntry>();
            // One entry per listed task; all of them share the same pairs list instance, and each
            // gets its default flag from whether the default column names that task.
            foreach (var task in tasks) {
                var entry = new CCDModeEntry(task, displayName, modeAndValues, defaultTasks.Contains(task));
                result.Add(entry);
            }
            return result;
        }

        private static List<ModeAndValue> parseModeAndValues(List<string> aCustomHeaders, List<string> aCustomCCDModeValueStrings) {
            // Header and value counts must match exactly, so a row with an extra or missing
            // delimiter fails.
            throwIfWrongCustomValueCount(aCustomHeaders, aCustomCCDModeValueStrings);

            var result = new List<ModeAndValue>();

            var valueStrings = aCustomCCDModeValueStrings.Select(x => x.Trim()).ToList();
            var headers = aCustomHeaders.Select(x => x.Trim()).ToList();

            for (var i = 0; i < valueStrings.Count; i++) {
                // A blank header or blank cell skips that column, so an unused mode is left out
                // instead of being stored with an empty value.
                if (string.IsNullOrWhiteSpace(headers[i]) || string.IsNullOrWhiteSpace(valueStrings[i])) continue;

                var modeAndValue = new ModeAndValue(headers[i], valueStrings[i]);
                result.Add(modeAndValue);
            }

            return result;
        }

        private static void throwIfWrongCustomValueCount(List<string> aCustomHeaders, List<string> aCustomReadOutValues) {
            var numValues = aCustomReadOutValues.Count;
            if (numValues != aCustomHeaders.Count) {
                throw new TableParseException("Num Custom Headers (" + aCustomHeaders.Count + ") != Num Custom Values (" + numValues + ")");
            }
        }

        private static List<CCDTask> parseTasksFromStringEntry(string aTasksString) {
            return aTasksString
                .Split(TaskAndDefaultDelimiter)
                .Select(x => x.Trim())
                .Select(x => stringToTaskOrNull(x))
                .NotNull()
                .ToList();
        }

        private static CCDTask? stringToTaskOrNull(string aString) {
            if (Enum.TryParse(aString, out CCDTask result)) {
                return result;
            }
            return null;
        }

    }

    [Serializable]
    public class TableParseException : Exception {
        public TableParseException() { }
        public TableParseException(string message) : base(message) { }
        public TableParseException(string message, Exception innerException) : base(message, innerException) { }
        protected TableParseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class UnknownElvoTraCCDTypeNumberException : Exception {
        public UnknownElvoTraCCDTypeNumberException() { }
        public UnknownElvoTraCCDTypeNumberException(string message) : base(message) { }
        public UnknownElvoTraCCDTypeNumberException(string message, Exception innerException) : base(message, innerException) { }
        protected UnknownElvoTraCCDTypeNumberException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

}
