/*
 * Turns an XML string into a typed object with XmlSerializer. Failures during deserialization,
 * including unknown attributes or elements, are converted into ElvoTraParseException. A separate
 * text pass escapes angle brackets that appear inside quoted runs, working on the raw characters
 * without parsing any XML.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ElvoTra.Base
{
    public static class XmlDeserializer
    {
        /// <summary>
        /// Deserializes aXml into T and reports every failure as ElvoTraParseException.
        /// </summary>
        public static T DeserializeXml<T>(string aXml)
          where T : class
        {
            // Create the xml TextReader
            MemoryStream mem = new MemoryStream();
            // The string is written into a memory stream with the writer's default encoding. The
            // stream is then rewound so the reader below decodes the same bytes from the start.
            StreamWriter writer = new StreamWriter(mem);
            writer.Write(aXml);
            writer.Flush();
            mem.Position = 0;

            using (StreamReader sr = new StreamReader(mem))
            {
                // Whitespace is kept, so text nodes that contain only whitespace still reach the
                // serializer.
                XmlReaderSettings settings = new XmlReaderSettings() { IgnoreWhitespace = false };
                XmlReader reader = XmlReader.Create(sr, settings);

                var deserializer = new XmlSerializer(typeof(T));
                // Throwing inside these handlers aborts deserialization. XmlSerializer wraps the
                // exception, usually in an InvalidOperationException, which the catch below
                // unwraps.
                deserializer.UnknownAttribute += (s, e) => throw ElvoTraParseException.Format("Unknown Attribute \"" + e.Attr.Name + "\"", e.Attr.OuterXml, e.LineNumber);
                // Colons are removed from the serializer's list of expected elements before it is
                // put into the message.
                deserializer.UnknownElement += (s, e) => throw ElvoTraParseException.Format("Unknown Element \"" + e.Element.Name + "\"", "expecting one of the following tags: " + e.ExpectedElements.Replace(":", ""), e.LineNumber);
                try
                {
                    var o = deserializer.Deserialize(reader);
                    // A null result becomes a plain exception that carries the full XML. The catch
                    // then rewraps it as ElvoTraParseException.
                    if (o == null)
                    {
                        throw new Exception("XmlSerializer.Deserialize() returned null.\n\nXML:\n" + aXml);
                    }

                    return (T)o;
                }
                catch (Exception ex) when (!(ex is ElvoTraParseException))
                {
                    // A parse exception thrown by a handler arrives one level down, as the inner
                    // exception. Rethrowing it keeps its own message instead of the wrapper's
                    // text.
                    ElvoTraParseException mwpex = ex.InnerException as ElvoTraParseException;
                    if (mwpex != null)
                    {
                        throw mwpex;
                    }
                    // Otherwise the outer message and the first inner message are joined: outer
                    // "A" with inner "B" becomes "A: B".
                    string msg = ex.Message;
                    if (ex.InnerException != null)
                    {
                        msg += ": " + ex.InnerException.Message;
                    }
                    throw new ElvoTraParseException(msg);
                }
            }
        }

        /// <summary>
        /// Replaces Escapes in double quotes in the xml string.
        /// </summary>
        public static string ReplaceXMLEscapesInQuotes(string aElvoTraXml)
        {
            // A single-state scanner. quoteChar remembers which quote opened the current run, so a
            // ' inside "..." does not close it.
            bool parsingInAQuote = false;
            char quoteChar = '\0';

            var result = new StringBuilder();
            for (int i = 0; i < aElvoTraXml.Length; i++)
            {
                // Any ' or " opens a run, even in element text, so an apostrophe in text content
                // starts a run that lasts until the next apostrophe. An unclosed quote keeps
                // escaping to the end of the string.
                bool aCharIsBeginOfQuttedString = aElvoTraXml[i] == '\'' || aElvoTraXml[i] == '"';

                ////////////////////////////////////
                // Not in quoted String
                if (parsingInAQuote == false)
                {
                    if (aCharIsBeginOfQuttedString)
                    {
                        quoteChar = aElvoTraXml[i];
                        parsingInAQuote = true;
                    }

                    result.Append(aElvoTraXml[i]);
                    continue;
                }

                ////////////////////////////////////
                // this else means: (parsingInAQuote == true)
                if (aElvoTraXml[i] == quoteChar)
                {
                    parsingInAQuote = false;
                    result.Append(aElvoTraXml[i]);
                    continue;
                }

                string mwpari = new string(aElvoTraXml[i], 1);

                ////////////////////////////////////
                // Check for xml escapes (parsingInAQuote == true)
                string s1 = mwpari.Replace("<", "&lt;");
                // Only < and > inside a run are escaped. The quote marks, & and all text outside
                // quotes are copied unchanged, so a="x<y" becomes a="x&lt;y".
                string s2 = s1.Replace(">", "&gt;");
                result.Append(s2);
            }
            return result.ToString();
        }
    }
}
