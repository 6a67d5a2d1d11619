using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ElvoTra.ParticleScout.Report.XmlIntelliSenseHelper
{
    /// <summary>
    /// Reads the XML text of the editor around the caret, without needing the document to be well formed.
    /// </summary>
    static class XmlParser
    {
        private static readonly Regex tagRegex = new Regex(@"<(/?)([^\s<>/!?]+)[^<>]*?(/?)>", RegexOptions.Compiled);

        /// <summary>
        /// The name of the tag whose text ends at <paramref name="aIndex"/> (the index of its '&gt;' or of a
        /// character inside it), or null where the index is not inside an opening tag.
        /// </summary>
        public static string GetElementAtCursor(string aText, int aIndex)
        {
            if (aIndex < 0 || aIndex >= aText.Length)
                return null;
            int start = aText.LastIndexOf('<', aIndex);
            if (start < 0 || aText.LastIndexOf('>', aIndex - 1 < 0 ? 0 : aIndex - 1) > start)
                return null;
            var match = Regex.Match(aText.Substring(start + 1, aIndex - start), @"^([^\s<>/]+)");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// True where the tag at <paramref name="aIndex"/> is the closing tag of <paramref name="aElement"/>
        /// ("&lt;/Name&gt;") or closes itself ("&lt;Name/&gt;").
        /// </summary>
        public static bool IsClosingElement(string aText, int aIndex, string aElement)
        {
            int start = aText.LastIndexOf('<', aIndex);
            if (start < 0)
                return false;
            string tag = aText.Substring(start, aIndex - start + 1);
            return tag.StartsWith("</" + aElement) || tag.EndsWith("/>");
        }

        /// <summary>
        /// The elements still open at the end of the text, outermost first.
        /// </summary>
        public static XmlElementInformation GetParentElementPath(string aText)
        {
            return openElements(aText);
        }

        /// <summary>
        /// The elements open at the caret, including the tag the caret is in while that tag is being typed.
        /// </summary>
        public static XmlElementInformation GetActiveElementStartPath(string aText, int aCaretOffset)
        {
            string before = aText.Substring(0, System.Math.Min(aCaretOffset, aText.Length));
            var result = openElements(before);
            int start = before.LastIndexOf('<');
            if (start >= 0 && before.LastIndexOf('>') < start)
            {
                var match = Regex.Match(before.Substring(start + 1), @"^([^\s<>/!?]+)");
                if (match.Success)
                    result.Elements.Add(new XmlElementInformation.PathElement(match.Groups[1].Value));
            }
            return result;
        }

        private static XmlElementInformation openElements(string aText)
        {
            var stack = new List<string>();
            foreach (Match match in tagRegex.Matches(aText))
            {
                string name = match.Groups[2].Value;
                if (match.Groups[1].Value == "/")
                {
                    int i = stack.LastIndexOf(name);
                    if (i >= 0)
                        stack.RemoveRange(i, stack.Count - i);
                }
                else if (match.Groups[3].Value != "/")
                {
                    stack.Add(name);
                }
            }

            var result = new XmlElementInformation();
            stack.ForEach(x => result.Elements.Add(new XmlElementInformation.PathElement(x)));
            return result;
        }
    }
}
