/*
 * Provides one shared ColorTable instance built from the CTScan values.
 */
namespace ElvoTra.SpectroscopyClient.CCDCameraImage
{
    internal class ColorTables
    {
        public static readonly ColorTable Scan = new ColorTable(ColorTableValues.CTScan);
    }
}
