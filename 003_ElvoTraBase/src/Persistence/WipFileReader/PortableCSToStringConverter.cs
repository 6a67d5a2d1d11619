/*
 * Writes PortableCSParameters as the version-1 text block read by PortableCSFromStringConverter.
 * It writes a header line and then one "key = value" line per field, separated by "\n" with no
 * trailing newline. Coordinates use the invariant culture so the decimal point does not depend on
 * locale, and the session id is written in upper case.
 */
using System.Linq;
using System.Globalization;

namespace ElvoTra.Base.Persistence.WipFileReader
{
    public static class PortableCSToStringConverter
    {
        public static string ToMetaDataString(PortableCSParameters aParams)
        {
            return
                "[PortableCSParametersVersion1]\n" +
                "Marker1 = " + getMarkerString(aParams.Marker1) + "\n" +
                "Marker2 = " + getMarkerString(aParams.Marker2) + "\n" +
                "Marker3 = " + getMarkerString(aParams.Marker3) + "\n" +
                @"SessionID = " + aParams.SessionID.ToString().ToUpperInvariant();
        }

        private static string getMarkerString(RealPositionXYZ aMarker)
        {
            var pos = new[] {aMarker.X, aMarker.Y, aMarker.Z}.Select(x => x.ToString(CultureInfo.InvariantCulture));
            return string.Join(" ", pos);
        }
    }
}
