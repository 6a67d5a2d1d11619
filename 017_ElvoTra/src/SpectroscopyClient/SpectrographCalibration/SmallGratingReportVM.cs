/*
 * Holds the bindable state of one grating's calibration report: date, status text, status, and the
 * deviation tables with their caption. Each setter stores the value and raises a change
 * notification only when it differs. Values are set by SmallGratingReport or
 * DummyCalibrationDataVM.
 */
using System;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    public class SmallGratingReportVM : VMBase
    {
        private DateTime? dateTime;
        /// <summary>
        /// Derived from DateTime: null when no date is set, otherwise the date in current-culture
        /// format.
        /// </summary>
        public string DateString => DateTime?.ToString();
        public DateTime? DateTime
        {
            get => dateTime;
            set
            {
                if (dateTime != value)
                {
                    dateTime = value;
                    PropChanged(nameof(DateTime));
                    // DateString has no setter of its own, so the DateTime setter also announces
                    // it; without this, bound date text would keep showing the old value.
                    Changed(nameof(DateString));
                }
            }
        }

        private string statusString;
        public string StatusString
        {
            get => statusString;
            set
            {
                if (statusString != value)
                {
                    statusString = value;
                    PropChanged(nameof(StatusString));
                }
            }
        }

        /// <summary>
        /// Nullable so a report can exist before any status is assigned.
        /// </summary>
        private CalibrationDataStatus? status;
        public CalibrationDataStatus? Status
        {
            get => status;
            set
            {
                if (status != value)
                {
                    status = value;
                    PropChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// Stays null when a calibration failed or when any spectrum lacked a before deviation.
        /// </summary>
        private TableVM deviationBeforeTable;
        public TableVM DeviationBeforeTable
        {
            get => deviationBeforeTable;
            set
            {
                if (deviationBeforeTable != value)
                {
                    deviationBeforeTable = value;
                    PropChanged(nameof(DeviationBeforeTable));
                }
            }
        }

        private string deviationBeforeTableCaption;
        public string DeviationBeforeTableCaption
        {
            get => deviationBeforeTableCaption;
            set
            {
                if (deviationBeforeTableCaption != value)
                {
                    deviationBeforeTableCaption = value;
                    PropChanged(nameof(DeviationBeforeTableCaption));
                }
            }
        }

        /// <summary>
        /// Filled only for calibrations where every spectrum has an after deviation; verifications
        /// leave it null.
        /// </summary>
        private TableVM deviationAfterTable;
        public TableVM DeviationAfterTable
        {
            get => deviationAfterTable;
            set
            {
                if (deviationAfterTable != value)
                {
                    deviationAfterTable = value;
                    PropChanged(nameof(DeviationAfterTable));
                }
            }
        }
    }
}
