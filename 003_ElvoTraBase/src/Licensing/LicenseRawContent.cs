/*
 * Parses license text of key=value lines into an ordered list of pairs. Values can be read by key
 * or replaced, and the pairs are written back as text in the same order.
 */
using System;
using System.Collections.Generic;

namespace ElvoTra.Base.Licensing
{
    public class LicenseRawContent
    {
        readonly List<KeyValue> tuples = new List<KeyValue>();

        public LicenseRawContent(string aLicenseText)
        {
            // Removing carriage returns lets CRLF and LF text split the same way; the split also
            // drops empty lines.
            aLicenseText = aLicenseText.Replace("\r", "");
            var lines = aLicenseText.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var aLine in lines)
            {
                var pair = aLine.Split(new string[] { "=" }, StringSplitOptions.None);
                // A line with no "=" or with more than one is skipped. "Name = X" gives the pair
                // (Name, X), while "a=b=c" is dropped.
                if (pair.Length != 2) continue;

                var key = pair[0].Trim();
                var value = pair[1].Trim();
                
                var newKeyValue = new KeyValue(key, value);
                tuples.Add(newKeyValue);
            }
        }

        public string this[string aKey]
        {
            get
            {
                var keyValue = tuples.SingleOrNull(aKeyValue => aKeyValue.Key == aKey);
                // Matches the key exactly, including case, and gives an empty string for a missing
                // key.
                return keyValue == null ? "" : keyValue.Value;
            }
        }

        public void ReplaceOrAddValueByKey(string aKey, string aValue)
        {
            var newKeyValue = new KeyValue(aKey, aValue);
            // Here the key matches ignoring case. A found pair is replaced at its position so the
            // text order is kept; otherwise the pair is appended.
            var index = tuples.FindIndex(x => x.Key.EqualsIgnoreCase(aKey));

            if (index != -1)
            {
                tuples[index] = newKeyValue;
                return;
            }

            tuples.Add(newKeyValue);
        }
        public int Count => tuples.Count;
        public KeyValue GetItem(int aIndex) => tuples[aIndex];

        public string ToLicenseText()
        {
            // Pairs are joined by "\n" with no trailing newline, and the trimmed spaces are not
            // restored, so "Name = X" comes back as "Name=X".
            var result = "";
            for (var i = 0; i < Count; i++)
            {
                var item = GetItem(i);
                result += item.Key + "=" + item.Value;

                if (i < Count - 1)
                {
                    result += "\n";
                }
            }

            return result;
        }

        public record KeyValue(string Key, string Value);
    }
}
