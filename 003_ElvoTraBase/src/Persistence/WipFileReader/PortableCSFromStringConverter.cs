/*
 * Turns a metadata text block into PortableCSParameters, reading the same layout that
 * PortableCSToStringConverter writes. The first line must be the version-1 header exactly. Each
 * later line must be a "key = value" pair. Marker1, Marker2, Marker3 and SessionID are then picked
 * out: each marker is parsed as three invariant-culture doubles and the session id as a Guid. Any
 * deviation ends in an ElvoTraParseException rather than a partial result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ElvoTra.Base.Persistence.WipFileReader
{
    public static class PortableCSFromStringConverter
    {
        public static PortableCSParameters FromMetaDataString(string aMetaData)
        {
            var lines = StringHelper.SplitNewLine(aMetaData);


            // The header is compared as is, with no trimming or case folding, so leading spaces or
            // another version tag fall through to the exception.
            if (lines[0] == "[PortableCSParametersVersion1]")
            {
                return loadVersion1(lines.Skip(1).ToList());
            }

            throw new ElvoTraParseException(
                "Can't convert PortableCS MetaData String. Wrong Header.");
        }

        private static PortableCSParameters loadVersion1(IEnumerable<string> aLines)
        {
            var keyValueParts = getKeyValueList(aLines);
            // Keys are matched case-sensitively after trimming; if a key appears twice, the first
            // occurrence wins and the rest are ignored.
            var marker1 = keyValueParts.FirstOrNull(x => x[0] == "Marker1");
            var marker2 = keyValueParts.FirstOrNull(x => x[0] == "Marker2");
            var marker3 = keyValueParts.FirstOrNull(x => x[0] == "Marker3");
            var sessionId = keyValueParts.FirstOrNull(x => x[0] == "SessionID");

            if (marker1 == null || marker2 == null || marker3 == null || sessionId == null)
            {
                throw new ElvoTraParseException("Missing parameters: " + string.Join("\n", aLines));
            }

            var m1 = parseMarkerFromString(marker1[1]);
            var m2 = parseMarkerFromString(marker2[1]);
            var m3 = parseMarkerFromString(marker3[1]);

            var id = parseSessionIDFromString(sessionId[1]);

            return new PortableCSParameters(m1, m2, m3, id);
        }

        private static List<string[]> getKeyValueList(IEnumerable<string> aLines)
        {
            // Every line is split on each '=' and both sides trimmed, so "Marker1 = 1 2 3" becomes
            // ["Marker1", "1 2 3"]; a value containing '=' or a line without one yields a part
            // count other than 2 and rejects the whole block.
            var keyValueParts = 
                aLines.ToList()
                .Select(x => x.Split('=')
                .ToList().Select(y=> y.Trim())
                .ToArray()).ToList();

            if (keyValueParts.Any(x => x.Length != 2))
            {
                throw new ElvoTraParseException("Expecting key value pairs separated by '=': " + string.Join("\n", aLines));
            }

            return keyValueParts;
        }

        private static RealPositionXYZ parseMarkerFromString(string aString)
        {
            // The split is on single spaces, so "1.5 2 3" gives three parts, while a doubled space
            // adds an empty part and fails the count check.
            var numbers = aString.Split(' ');
            if (numbers.Length != 3)
            {
                throw new ElvoTraParseException("Missing number on marker: " + aString);
            }

            var parsed = numbers.Select(x =>
            {
                var result = x.TryParseDoubleInvariant();
                if (!result.HasValue)
                {
                    throw new ElvoTraParseException("Error parsing number on marker: " + aString);
                }

                return result.Value;
            }).ToList();

            return new RealPositionXYZ(parsed[0], parsed[1], parsed[2]);
        }

        private static Guid parseSessionIDFromString(string aString)
        {
            Guid parsedGuid;
            if (Guid.TryParse(aString, out parsedGuid))
            {
                return parsedGuid;
            }
            throw new ElvoTraParseException("Error parsing session id: " + aString);
        }
    }
}
