using SciChart.Charting.Visuals;

namespace ElvoTra.Base.UI.GraphViewer
{
    class SciChartElvoTraLicense
    {
        public static void InitSciChartLicense()
        {
            // Registers the key only once per process; later calls return at once.
            if (licenseInitialized)
            {
                return;
            }

            // this is only required at init, actually one could also leave it out
            SciChartSurface.SetRuntimeLicenseKey("<YOUR_SCICHART_LICENSE_KEY>");
            licenseInitialized = true;
        }

        // not thread safe, but we don't care in our case if it happens
        static bool licenseInitialized;
    }
}
