/*
 * Turns semicolon-separated text into an array of objects of type T by matching each header to a
 * public field of T by name and converting each cell with that field type's TypeConverter under
 * the invariant culture. LoadCSV runs the pipeline: it splits the text into a header line and data
 * rows, maps headers to a field and a column index, checks every row's cell count, drops rows
 * whose cells are all blank, and then builds one instance per row. The two Load wrappers read a
 * file and, on a file or parse error, log it or show a dialog and return an empty array; any other
 * exception propagates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;
using System.IO;

namespace ElvoTra.Base.Persistence
{
    public static class CSVLoader
    {
        /// <summary>
        /// Pairs a field of T with the position of its column in the header line, so each row's
        /// cell is fetched by index.
        /// </summary>
        private class FieldInfoWithIndex
        {
            public FieldInfoWithIndex(FieldInfo aFieldInfo, int aColumnIndex)
            {
                FieldInfo = aFieldInfo;
                ColumnIndex = aColumnIndex;
            }

            public FieldInfo FieldInfo { get; }
            public int ColumnIndex { get; }
        }

        private const string commentStart = "#";
        private const char separator = ';';

        /// <summary>
        /// The exception filter catches only what IsFileOrParseException accepts. On those, the
        /// warning and the full exception text are logged and an empty array is returned, so an
        /// empty result can mean either no data rows or a failed load.
        /// </summary>
        public static T[] LoadAndLogErrors<T>(string aFileName, string aWarning) where T : class
        {
            try
            {
                string csvText = File.ReadAllText(aFileName);
                return LoadCSV<T>(csvText);
            }
            catch (Exception e2) when (IsFileOrParseException(e2))
            {
                Logger.Log(aWarning + "\n\n" + e2.ToString(), LogLevel.Warning);
                return new T[0];
            }
        }
        /// <summary>
        /// Works like LoadAndLogErrors, but shows the short exception message in an error dialog
        /// and passes the full exception text as detail.
        /// </summary>
        public static T[] LoadAndShowErrors<T>(string aFileName, string aWarning) where T : class
        {
            try
            {
                string csvText = File.ReadAllText(aFileName);
                return LoadCSV<T>(csvText);
            }
            catch (Exception e2) when (IsFileOrParseException(e2))
            {
                DialogHelper.ShowError(aWarning + "\n\n" + e2.Message, "ElvoTra Error", e2.ToString());
                return new T[0];
            }
        }


        public static bool IsFileOrParseException(Exception e)
        {
            return FileExceptionHandler.IsFileException(e) || e is ElvoTraParseException;
        }

        public static T[] LoadCSV<T>(string aCSVText)
        {
            var aHeadersAndDataRows = createHeadersAndDataRows(aCSVText);
            IEnumerable<FieldInfoWithIndex> aFieldInfosWithIndex = createFieldInfosWithIndex<T>(aHeadersAndDataRows.Headers);

            // Each row is split on every ';' with no quote handling, and each cell is trimmed.
            List<string[]> rowsSplit = aHeadersAndDataRows.DataRows.Select(x => x.Split(separator)).Select(x => x.Select(y => y.Trim()).ToArray()).ToList();
            // Every row's cell count is checked against the full header count, comment columns
            // included, before any object is created. For headers "Name;#Note;Value", each row
            // needs three cells.
            rowsSplit.ForEach(x => throwIfWrongRowDataCount(aHeadersAndDataRows.Headers, x));
            // A row like " ; ; " survives the blank-line filter in createHeadersAndDataRows but
            // yields only empty cells, so it is dropped here instead of producing a default
            // object.
            var res = rowsSplit.Where(x => x.Any(y => y != ""))
                .Select(x => createClassInstanceFromRow<T>(x, aFieldInfosWithIndex)).ToList();
            return res.ToArray();
        }

        private static HeadersAndDataRows createHeadersAndDataRows(string aCSVText)
        {
            aCSVText = aCSVText.Replace("\r\n", "\n");
            string[] aLines = aCSVText.Split('\n');
            string[] aHeaders = new string[0];
            // Split always returns at least one element, so empty text gives a single empty header
            // and no rows. getHeadersToUseOrThrow then reports every field of T as missing.
            if (aLines.Any())
                aHeaders = aLines[0].Split(separator).Select(x => x.Trim()).ToArray();  // first line are headers
            // Lines that are empty or only whitespace are removed, so trailing newlines do not
            // create rows.
            string[] aRows = aLines.Skip(1).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            return new HeadersAndDataRows(aHeaders, aRows);
        }

        record HeaderWithIndex(string Header, int Index);

        private static IEnumerable<FieldInfoWithIndex> createFieldInfosWithIndex<T>(string[] aHeaders)
        {
            var aHeadersToUse = getHeadersToUseOrThrow<T>(aHeaders);
            // The list is materialized once, so the reflection lookups are not repeated each time
            // the sequence is enumerated for a row.
            return aHeadersToUse.Select(x => new FieldInfoWithIndex(getFieldInfoOrThrow<T>(x.Header), x.Index)).ToList();
        }

        // returns headers to use in original order
        private static HeaderWithIndex[] getHeadersToUseOrThrow<T>(string[] aHeaders)
        {
            // GetFields returns the public fields of T, static ones included, and every one of
            // them must have a column; properties are not considered.
            List<string> expectedHeaders = typeof(T).GetFields().Select(x => x.Name).ToList();

            List<HeaderWithIndex> aHeadersToUse = new List<HeaderWithIndex>();
            for (int i = 0; i < aHeaders.Length; i++)
            {
                string header = aHeaders[i];
                // Matching is exact and case-sensitive. A header starting with "#" is ignored even
                // if the rest names a field, and a header naming no field is ignored as well.
                // Example: "Min;#Max;Extra;Max" against fields Min and Max uses columns 0 and 3. A
                // repeated header is used twice, and the later column's value ends up in the
                // field.
                if (!header.StartsWith(commentStart) && expectedHeaders.Contains(header))   // skip columns starting with "#"
                    aHeadersToUse.Add(new HeaderWithIndex(header, i));
            }

            // Example: a header line of only "Min" for a type with fields Min and Max throws and
            // lists "Max".
            var missingHeaders = expectedHeaders.Where(x => !aHeadersToUse.Any(y => y.Header == x)).ToList();
            if (missingHeaders.Any())
            {
                string missingHeader = string.Join(", ", missingHeaders);
                throw new ElvoTraParseException("The ElvoTra Text column headers are different\nfrom definition of type \"" + typeof(T).ToString() + "\":\n\nMissing column(s) \"" + missingHeader + "\" in CSV file.");
            }

            return aHeadersToUse.ToArray();
        }


        private static FieldInfo getFieldInfoOrThrow<T>(string aColumnHeader)
        {
            FieldInfo aFieldInfo = typeof(T).GetField(aColumnHeader);
            if (aFieldInfo == null)   // should not happen
                throw new ElvoTraParseException("Unknown field \"" + aColumnHeader + "\" in type \"" + typeof(T).ToString() + "\"");
            return aFieldInfo;
        }


        private static void throwIfWrongRowDataCount(string[] aHeaders, string[] aRowSplit)
        {
            if (aRowSplit.Length != aHeaders.Length)
                throw new ElvoTraParseException("Row data count does not match header count:\n\"" + String.Join(";", aRowSplit) + "\"");
        }

        private static T createClassInstanceFromRow<T>(string[] aRowSplit, IEnumerable<FieldInfoWithIndex> aFieldInfosWithIndex)
        {
            // Activator.CreateInstance<T> needs a parameterless constructor it can call. Every
            // public field gets a value below, while non-public fields keep whatever the
            // constructor set.
            T aCurrentObject = Activator.CreateInstance<T>();
            foreach (FieldInfoWithIndex aFieldWithIndex in aFieldInfosWithIndex)
            {
                string aRowValue = aRowSplit[aFieldWithIndex.ColumnIndex];
                FieldInfo aFieldInfo = aFieldWithIndex.FieldInfo;
                object aRowValueConvertedToFieldType = convertStringOrThrow(aRowValue, aFieldInfo.FieldType);
                aFieldInfo.SetValue(aCurrentObject, aRowValueConvertedToFieldType);
            }

            return aCurrentObject;
        }


        // throws ElvoTraParseException
        private static object convertStringOrThrow(string aRowValue, Type aFieldType)
        {
            try
            {
                // The invariant culture makes "1.5" parse as 1.5 for a double field on any system
                // locale. Any failure, including a missing converter, is rethrown as
                // ElvoTraParseException naming the cell text and the type, so the Load wrappers
                // catch it.
                return getConverterOrThrow(aFieldType).ConvertFrom(null, CultureInfo.InvariantCulture, aRowValue);
            }
            catch (Exception e)
            {
                throw new ElvoTraParseException("Error converting string \"" + aRowValue + "\" to Type \"" + aFieldType.Name + "\": " + e.Message);
            }
        }

        private static TypeConverter getConverterOrThrow(Type aFieldType)
        {
            TypeConverter aConverter = TypeDescriptor.GetConverter(aFieldType);
            if (aConverter == null)
                throw new ElvoTraParseException("Don't find converter to convert string to field type \"" + aFieldType.ToString() + "\"");
            return aConverter;
        }

        private class HeadersAndDataRows
        {
            public HeadersAndDataRows(string[] aHeaders, string[] aRows)
            {
                Headers = aHeaders;
                DataRows = aRows;
            }

            public string[] Headers { get; }
            public string[] DataRows { get; }
        }
    }
}
