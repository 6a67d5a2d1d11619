/*
 * Writes objects of type T as semicolon-separated text: a header line of T's public field names,
 * then one line per element, with each field value formatted through
 * ASCIIImportExportHelper.ImportExportASCIINumberFormat. It uses the same ';' separator and
 * field-name headers that CSVLoader.LoadCSV reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base.Persistence
{
    public static class CSVSaver
    {
        public static string CreateCSVFromData<T>(IEnumerable<T> aElements)
        {
            var aFieldInfos = typeof(T).GetFields();
            var aHeaders = aFieldInfos.Select(x => x.Name);
            string aHeaderString = string.Join(";", aHeaders);

            List<string> aLinesToWrite = new List<string>();
            foreach (T aElement in aElements)
            {
                var aValuesOfObject = aFieldInfos.Select(x => x.GetValue(aElement));
                var aLineToWrite = "";
                bool first = true;
                foreach (var aValueOfObject in aValuesOfObject)
                {
                    // string.Format renders a null field value as an empty cell, and values are
                    // written without escaping.
                    var aLineString = string.Format(ASCIIImportExportHelper.ImportExportASCIINumberFormat, "{0}", aValueOfObject);
                    if (!first)
                        aLineToWrite += ";";
                    aLineToWrite += aLineString;
                    first = false;
                }
                aLinesToWrite.Add(aLineToWrite);
            }
            // Lines are joined with '\n' and get no trailing newline. An empty sequence still
            // yields the header line followed by "\n".
            string linesToWrite = string.Join("\n", aLinesToWrite);
            string res = aHeaderString + "\n" + linesToWrite;
            return res;
        }

    }
}
