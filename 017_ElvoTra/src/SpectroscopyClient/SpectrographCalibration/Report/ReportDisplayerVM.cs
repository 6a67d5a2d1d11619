/*
 * ReportDisplayerVM exposes the report VMs shown by the displayer. DummyReportDisplayerVM reads
 * Dummy once and lists that same instance twice.
 */
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    internal class ReportDisplayerVM : VMBase
    {
        #region ----- Properties -------------------------------------------------------------------


        public IEnumerable<GratingReportVM> Entries { get; set; }

        #endregion
    }

    internal class DummyReportDisplayerVM : ReportDisplayerVM
    {
        public DummyReportDisplayerVM()
        {
            var dummy = DummyGratingReportVM.Dummy;
            Entries = new List<GratingReportVM> { dummy, dummy };
        }
    }
}
