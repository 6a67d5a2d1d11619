/*
 * Builds report view models for each stage of a grating calibration: queued, starting, failed, and
 * finished from stored calibration data. CreateFromConfig decides between success and error from
 * the calculation error and the first spectrum error. Only on success does it fill min/max
 * deviation tables, through updateDeviationInCalibrationDataVM, which formats them with
 * createMinMaxTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    internal class SmallGratingReport
    {
        public static SmallGratingReportVM CreateInQueue()
        {
            // Only the queued report is stamped with the current time; the calibrating and error
            // reports leave DateTime null.
            return new SmallGratingReportVM()
            {
                DateTime = DateTime.Now,
                Status = CalibrationDataStatus.InQueue,
                StatusString = "In Queue",
                DeviationBeforeTable = null,
                DeviationAfterTable = null,
            };
        }

        public static SmallGratingReportVM CreateCalibrating(string aCalibString)
        {
            return new SmallGratingReportVM()
            {
                Status = CalibrationDataStatus.Calibrating,
                StatusString = "Starting " + aCalibString,
            };
        }

        public static SmallGratingReportVM CreateError(string aStatusString)
        {
            return new SmallGratingReportVM()
            {
                StatusString = aStatusString,
                Status = CalibrationDataStatus.Error
            };
        }

        public static SmallGratingReportVM CreateFromConfig(CalibrationDataConfig aDataConfig)
        {
            var smallReportVM = new SmallGratingReportVM();

            string calibrationString = aDataConfig.Type == CalibrationType.Calibration ? "Calibration" : "Verification";
            // Only the first spectrum that carries an error is reported; errors of later spectra
            // are not shown.
            string allSpectraErrors = aDataConfig.Spectra.FirstOrNull(x => x.Error != null)?.Error;
            if (aDataConfig.CalibrationCalculationError == null && allSpectraErrors == null)
            {
                smallReportVM.Status = CalibrationDataStatus.Successful;
                smallReportVM.StatusString = calibrationString + " Successful";
                updateDeviationInCalibrationDataVM(smallReportVM, aDataConfig);
            }
            else
            {
                smallReportVM.Status = CalibrationDataStatus.Error;
                // When both are present, the calculation error is shown and the spectrum error is
                // dropped.
                smallReportVM.StatusString = calibrationString + " Error:\n" + (aDataConfig.CalibrationCalculationError ?? allSpectraErrors);
            }

            // The date comes from the stored data in both the success and the error case.
            smallReportVM.DateTime = aDataConfig.DateTimeConfig.DateTime;
            return smallReportVM;
        }

        private static void updateDeviationInCalibrationDataVM(SmallGratingReportVM aVM, CalibrationDataConfig aConfig)
        {
            var spectra = aConfig.Spectra;
            // With no spectra, no tables are built, and GetMinMax is never called on an empty
            // array.
            if (!spectra.Any())
            {
                return;
            }

            // A table is built only when every spectrum has a deviation; one missing value leaves
            // the whole before table null.
            if (spectra.All(x => x.DeviationBefore != null))
            {
                var valuesNM = MathStatistics.GetMinMax(spectra.Select(x => x.DeviationBefore.DeviationNM).ToArray());
                var valuesCCD = MathStatistics.GetMinMax(spectra.Select(x => x.DeviationBefore.DeviationCCDPixels).ToArray());
                aVM.DeviationBeforeTable = createMinMaxTable(valuesNM, valuesCCD);

                // A verification has no after table, so its single table is captioned just
                // "Error".
                if (aConfig.Type == CalibrationType.Verification)
                {
                    aVM.DeviationBeforeTableCaption = "Error";
                }
                else
                {
                    aVM.DeviationBeforeTableCaption = "Error Before";
                }
            }

            // An after table exists only for calibrations. Its caption is never set here.
            if (aConfig.Type == CalibrationType.Calibration && spectra.All(x => x.DeviationAfter != null))
            {
                var valuesNM = MathStatistics.GetMinMax(spectra.Select(x => x.DeviationAfter.DeviationNM).ToArray());
                var valuesCCD = MathStatistics.GetMinMax(spectra.Select(x => x.DeviationAfter.DeviationCCDPixels).ToArray());
                aVM.DeviationAfterTable = createMinMaxTable(valuesNM, valuesCCD);
            }
        }

        /// <summary>
        /// Values use invariant culture, with three decimals for nm and one for pixels. For
        /// example, 0.23149 becomes "0.231 nm" and 2.46 becomes "2.5 px".
        /// </summary>
        private static TableVM createMinMaxTable(MathStatistics.MinMax<double> aMinMaxNM, MathStatistics.MinMax<double> aMinMaxPX)
        {
            return new TableVM()
            {
                TableColumns = new List<TableColumnVM>()
                {
                    new TableColumnVM()
                    {
                        Header = "Min",
                        Values = new List<TableColumnValueVM>()
                        {
                            new TableColumnValueVM(aMinMaxNM.Min.ToStringInvariant("F3") + " nm"),
                            new TableColumnValueVM(aMinMaxPX.Min.ToStringInvariant("F1") + " px"),
                        },
                    },
                    new TableColumnVM()
                    {
                        Header = "Max",
                        Values = new List<TableColumnValueVM>()
                        {
                            new TableColumnValueVM(aMinMaxNM.Max.ToStringInvariant("F3") + " nm"),
                            new TableColumnValueVM(aMinMaxPX.Max.ToStringInvariant("F1") + " px"),
                        },
                    },
                }
            };
        }
    }
}
