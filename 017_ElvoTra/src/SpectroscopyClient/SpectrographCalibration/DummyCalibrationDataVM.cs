/*
 * Gives a report view model preset to a successful calibration, with identical fixed min/max
 * tables as the before and after deviations, so report content can be shown without running a
 * calibration.
 */
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    public class DummyCalibrationDataVM : SmallGratingReportVM
    {
        public DummyCalibrationDataVM()
        {
            StatusString = "Calibration Successful";
            Status = CalibrationDataStatus.Successful;
            // Each call builds a new table, so the before and after tables are separate instances
            // with equal contents.
            DeviationBeforeTable = CreateDummyTableVM();
            DeviationAfterTable = CreateDummyTableVM();
        }

        /// <summary>
        /// Uses the layout of SmallGratingReport's min/max tables: a Min and a Max column, each
        /// holding a nm row and then a px row.
        /// </summary>
        public static TableVM CreateDummyTableVM()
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
                            new TableColumnValueVM("0.231 nm"),
                            new TableColumnValueVM("2.5 px"),
                        },
                    },
                    new TableColumnVM()
                    {
                        Header = "Max",
                        Values = new List<TableColumnValueVM>()
                        {
                            new TableColumnValueVM("0.742 nm"),
                            new TableColumnValueVM("4.1 px"),
                        },
                    },
                }
            };
        }
    }
}
