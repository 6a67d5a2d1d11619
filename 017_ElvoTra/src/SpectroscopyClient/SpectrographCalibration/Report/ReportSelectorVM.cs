/*
 * View models for the report selection dialog. ReportSelectorVM holds the command and the entries.
 * Each ReportSelectorEntryVM wraps one index entry with a caption, its success flag and a
 * selection state that ShowSelectedCommand reads.
 */
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    internal class ReportSelectorVM : VMBase
    {
        #region ----- Properties -------------------------------------------------------------------

        public ActionCommand ShowSelectedCommand { get; set; }
        /// <summary>
        /// Starts as an empty list, so the command's CanExecute check finds no selection instead of
        /// a null sequence before Entries is assigned.
        /// </summary>
        public IEnumerable<ReportSelectorEntryVM> Entries { get; set; } = new List<ReportSelectorEntryVM>();

        #endregion
    }

    internal class ReportSelectorEntryVM : VMBase
    {
        #region ----- Construction -----------------------------------------------------------------

        public ReportSelectorEntryVM(CalibrationManagerEntryConfig aConfig, string aCaption)
        {
            Config = aConfig;
            Caption = aCaption;
            WasSuccessful = aConfig.CalibrationSuccessful;
        }

        #endregion

        #region ----- Properties -------------------------------------------------------------------

        public readonly CalibrationManagerEntryConfig Config;
        public string Caption { get; }

        public bool WasSuccessful { get; }


        public bool IsSelected { get; set; }

        #endregion
    }
}
