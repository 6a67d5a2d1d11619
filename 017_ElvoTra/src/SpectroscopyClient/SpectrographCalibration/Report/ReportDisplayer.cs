/*
 * Opens a window that lists one grating report per calibration data config. Each config becomes a
 * GratingReport whose VM is collected into ReportDisplayerVM.Entries, and the view is shown
 * centred on the main window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.Base.Licensing;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{

    internal class ReportDisplayer
    {

        #region ----- Public Methods ---------------------------------------------------------------

        internal static void Show(IEnumerable<CalibrationDataConfig> aDataConfigs, string aTitle = "Report")
        {
            // create vm
            var vm = new ReportDisplayerVM()
            {
                Entries = aDataConfigs.Select(x =>
                {
                    // Every report receives the whole aDataConfigs sequence as its second
                    // argument, which enumerates it once per entry, so callers pass a materialised
                    // list; ToList builds each GratingReport only once.
                    var reportDisplayer = new GratingReport(x, aDataConfigs, LicenseProvider.SupportLicenseAvailable);
                    return reportDisplayer.VM;
                }).ToList()
            };

            // create view
            var v = new ReportDisplayerView { DataContext = vm };
            var openInfo = new WindowOpenInfo(WindowOpenPosition.CenterOwner, Application.Current.MainWindow);
            openInfo.ShowInTaskBar = true;

            WindowCreator.ShowWindow(v, aTitle, 1280, 1000, openInfo);
        }

        #endregion

    }
}
