/*
 * Builds the view model for a grating calibration report from one calibration config. The
 * constructor fills in the captions, the error text, the calibration parameters and a sorted
 * spectrum list once. It then subscribes to the view model's toggle event, so updateTable rebuilds
 * the statistics tables from currentConfig whenever a toggle changes. createTableVM drops spectra
 * that have errors and builds rows through addVMsForLine, which appends one cell to each column
 * list per call. This keeps every column the same length and in the same order. The list of all
 * configs is only handed on to GraphAnalysis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    class GratingReport
    {
        public GratingReportVM VM { get; } = new GratingReportVM();

        /// <summary>
        /// Kept so that updateTable can re-read it each time a toggle changes after construction.
        /// </summary>
        private readonly CalibrationDataConfig currentConfig;
        /// <summary>
        /// Decides whether the detailed table, the Peak Width column and graph analysis appear.
        /// </summary>
        private readonly bool supportLicenseAvailable;

        public GratingReport(CalibrationDataConfig aCurrentConfig, IEnumerable<CalibrationDataConfig> aAllConfigs, bool aSupportLicenseAvailable)
        {
            currentConfig = aCurrentConfig;
            supportLicenseAvailable = aSupportLicenseAvailable;

            // Both branches start with the toggle off and differ only in the caption; updateTable
            // inverts the toggle's meaning for verification configs.
            if (aCurrentConfig.Type == CalibrationType.Verification)
            {
                VM.ShowBeforeOrAfterCaption = "Show simulated calibration values";
                VM.ShowBeforeOrAfter = false;
            }
            else
            {
                VM.ShowBeforeOrAfterCaption = "Show last calibration";
                VM.ShowBeforeOrAfter = false;
            }

            VM.Caption = aCurrentConfig.SpectrographDisplayName + " - "
                + aCurrentConfig.GratingDisplayName + " - "
                + aCurrentConfig.DateTimeConfig.DateTime.ToString();

            VM.SubCaption = "Type: " + aCurrentConfig.Type.ToString() + "\n"
                 + "CCD: " + aCurrentConfig.CCDModelName
                 + ", Pixels: " + aCurrentConfig.CCDNumPixelsX.ToString()
                 + ", Pixel Size [µm]: " + aCurrentConfig.CCDPixelSizeXMicrons.ToStringInvariant("F2");

            // The spectrum error is added only when it is non-blank and differs from the
            // calculation error, so the same message is not shown twice. For example, a
            // calculation error "Fit failed" and a first spectrum error "No peak" are combined
            // with a newline separator.
            var calculationError = aCurrentConfig.CalibrationCalculationError;
            var firstSpectrumError = aCurrentConfig.Spectra.FirstOrNull(x => x.Error != null);
            if (firstSpectrumError != null && firstSpectrumError.Error != calculationError && !string.IsNullOrWhiteSpace(firstSpectrumError.Error))
            {
                calculationError = StringHelper.CombineStrings("\n", calculationError, firstSpectrumError.Error);
            }
            VM.Error = calculationError;

            // Parameters appear only for real calibrations that produced a result; for
            // verifications CalibrationParameters stays unset.
            if (aCurrentConfig.CalibrationResult != null && aCurrentConfig.Type == CalibrationType.Calibration)
            {
                VM.CalibrationParameters = CalibrationParameterVMCreator.CreateCalibrationParameters(aCurrentConfig.CalibrationResult, aCurrentConfig.CCDPixelSizeXMicrons, aSupportLicenseAvailable);
            }

            // Spectra are ordered by emission line ascending, then by peak pixel descending when a
            // line occurs more than once, which is the same order the detailed table uses.
            VM.Spectra = aCurrentConfig.Spectra
                .OrderBy(x => x.EmissionLineNM)
                .ThenByDescending(x => x.PeakPixelPosition)
                .Select(x => createReportSpectrumVM(x))
                .ToList();

            VM.CopySpectrumToClipboardForWPCommand = new ActionCommand<ReportSpectrumVM>((aVM) => copySpectrumToClipboard(aVM), (aVM) => aVM != null);

            // The handler is subscribed before the first updateTable call, so every later toggle
            // change rebuilds the tables.
            VM.OnPixelUnitOrShowBeforeChanged += () =>
            {
                updateTable();
            };

            updateTable();

            // The analysis view model is attached only when it offers at least one mode and the
            // support license is present; otherwise GraphAnalysisVM stays null.
            var graphAnalysis = new GraphAnalysis(aCurrentConfig, aAllConfigs);
            if (graphAnalysis.VM.AnalysisModes.Count() > 0 & aSupportLicenseAvailable)
            {
                VM.GraphAnalysisVM = graphAnalysis.VM;
            }

            VM.ExportCSVCommand = new ActionCommand(()=>exportCSVToClipboard(), () => DeveloperFlags.IsDevelop()) ;
        }

        /// <summary>
        /// For calibrations the toggle directly means "show before-calibration deviations". For
        /// verifications it is inverted, so the unchecked default shows DeviationBefore and
        /// checking the box shows DeviationAfter.
        /// </summary>
        private void updateTable()
        {
            // flip logic for verification
            bool showBefore;
            if (currentConfig.Type == CalibrationType.Verification)
            {
                showBefore = !VM.ShowBeforeOrAfter;
            }
            else
            {
                showBefore = VM.ShowBeforeOrAfter;
            }

            // A null table here means no spectrum was free of errors.
            VM.StatisticsTable = createTableVM(currentConfig, false, showBefore, VM.ShowPixelUnit, supportLicenseAvailable);
            if (supportLicenseAvailable)
            {
                VM.DetailedStatisticsTable = createTableVM(currentConfig, true, showBefore, VM.ShowPixelUnit, supportLicenseAvailable);
            }
        }

        /// <summary>
        /// The caption is the emission line with three decimals, plus " (ERROR)" when the spectrum
        /// failed; for example, 546.074 with an error gives "546.074 nm (ERROR)". The deviation
        /// lines of the info text appear only when that deviation exists.
        /// </summary>
        private static ReportSpectrumVM createReportSpectrumVM(CalibrationSpectrumConfig aConfig)
        {
            ReportSpectrumVM returnVM = new ReportSpectrumVM(aConfig);
            
            var caption = aConfig.EmissionLineNM.ToStringInvariant("F3") + " nm";
            if(aConfig.Error != null)
            {
                caption += " (ERROR)";
            }
            returnVM.Caption = caption;

            var infoString = "";
            infoString += "Integration Time [s]: " + aConfig.IntegrationTimeSeconds.ToStringInvariant("F3") + "\n";
            if (aConfig.DeviationBefore != null)
            {
                infoString += "Deviation Before: " + aConfig.DeviationBefore.DeviationCCDPixels.ToStringInvariant("F3") + "px / " + aConfig.DeviationBefore.DeviationNM.ToStringInvariant("F3") + "nm\n";
            }

            if (aConfig.DeviationAfter != null)
            {
                infoString += "Deviation After: " + aConfig.DeviationAfter.DeviationCCDPixels.ToStringInvariant("F3") + "px / " + aConfig.DeviationAfter.DeviationNM.ToStringInvariant("F3") + "nm\n";
            }

            infoString += "Found Peak Position [px]: " + aConfig.PeakPixelPosition.ToStringInvariant("F3") + "\n";
            infoString += "Found Peak Width [px]: " + aConfig.PeakWidthPX.ToStringInvariant("F3") + "\n";

            if (aConfig.Error != null)
            {
                infoString += "ERROR: " + aConfig.Error + "\n";
            }

            returnVM.InfoString = infoString;

            return returnVM;
        }
        
        /// <summary>
        /// Returns null when every spectrum has an error. In summary mode the table has one row per
        /// distinct emission line, a final "All" row and a StdDev column. In detailed mode it has
        /// one row per spectrum and no StdDev column. Peak Width is added only with the license.
        /// </summary>
        private static TableVM createTableVM(CalibrationDataConfig aConfig, bool aShowDetails, bool aShowBefore, bool aShowPixelUnit, bool aSupportLicenseAvailable)
        {
            var spectraWithoutError = aConfig.Spectra.Where(x => x.Error == null).ToList();

            if (!spectraWithoutError.Any())
            {
                return null;
            }

            var returnTable = new TableVM();

            returnTable.CellPadding = new Thickness(5);

            // The header colour of the deviation columns tells the two views apart: beige for
            // before-calibration values, dark sea green for after.
            Color minMaxStdColor = Colors.Beige;
            if (!aShowBefore)
            {
                minMaxStdColor = Colors.DarkSeaGreen;
            }

            var emissionLineColumnVM = new TableColumnVM("Emission Line")
            {
                ColumnHeaderColor = Colors.LightSeaGreen
            };
            var minColumnVM = new TableColumnVM("Min")
            {
                ColumnHeaderColor = minMaxStdColor
            };
            var maxColumnVM = new TableColumnVM("Max")
            {
                ColumnHeaderColor = minMaxStdColor
            };
            var avgColumnVM = new TableColumnVM("StdDev")
            {
                ColumnHeaderColor = minMaxStdColor
            };
            var avgPeakWidthColumnVM = new TableColumnVM("Peak Width")
            {
                ColumnHeaderColor = Colors.PeachPuff
            };
            returnTable.TableColumns = new List<TableColumnVM>
            {
                emissionLineColumnVM,
                minColumnVM,
                maxColumnVM
            };

            if (!aShowDetails)
            {
                returnTable.TableColumns.Add(avgColumnVM);
            }

            if (aSupportLicenseAvailable)
            {
                returnTable.TableColumns.Add(avgPeakWidthColumnVM);
            }


            // Each detailed row covers a single spectrum, so its Min and Max both equal that
            // spectrum's deviation.
            if (aShowDetails)
            {
                spectraWithoutError = spectraWithoutError.OrderBy(x => x.EmissionLineNM).ThenByDescending(x => x.PeakPixelPosition).ToList();

                foreach (CalibrationSpectrumConfig configSpectrum in spectraWithoutError)
                {
                    var emissionLineNM = configSpectrum.EmissionLineNM;
                    // Example: a line at 435.834 nm with its peak at pixel 812.46 gets the header
                    // "435.834nm  at  0812.5px".
                    var headerString = emissionLineNM.ToStringInvariant("F3") + "nm  at  " + configSpectrum.PeakPixelPosition.ToStringInvariant("0000.0") + "px";
                    var headerColor = ColorHelper.WavelengthToColor(emissionLineNM, 0.3);

                    addVMsForLine(new List<CalibrationSpectrumConfig>() { configSpectrum }, headerString, headerColor, aShowBefore, aShowPixelUnit, emissionLineColumnVM.Values, minColumnVM.Values, maxColumnVM.Values, avgColumnVM.Values, avgPeakWidthColumnVM.Values);
                }
            }
            else
            {
                // Grouping uses the exact EmissionLineNM value, so two lines that differ only
                // beyond the third decimal become separate rows with the same printed header.
                foreach (var group in
                    from x in spectraWithoutError
                    group x by x.EmissionLineNM into g
                    orderby g.Key
                    select g) // group by emission line
                {
                    var emissionLineNM = group.Key;
                    var headerString = emissionLineNM.ToStringInvariant("F3");
                    var headerColor = ColorHelper.WavelengthToColor(emissionLineNM, 0.3);

                    addVMsForLine(group, headerString, headerColor, aShowBefore, aShowPixelUnit, emissionLineColumnVM.Values, minColumnVM.Values, maxColumnVM.Values, avgColumnVM.Values, avgPeakWidthColumnVM.Values);
                }

                addVMsForLine(spectraWithoutError, "All", Colors.LightGray, aShowBefore, aShowPixelUnit, emissionLineColumnVM.Values, minColumnVM.Values, maxColumnVM.Values, avgColumnVM.Values, avgPeakWidthColumnVM.Values);
            }

            return returnTable;
        }

        /// <summary>
        /// Each call adds exactly one cell to each of the five column lists. A cell shows "---"
        /// when its value can't be computed: the peak width needs every spectrum to be error-free,
        /// and Min, Max and StdDev need the chosen deviation to be present on every spectrum.
        /// </summary>
        private static void addVMsForLine(IEnumerable<CalibrationSpectrumConfig> aSpectra, string aHeader, Color aHeaderColor, bool aShowBefore, bool aShowPixelUnit, List<TableColumnValueVM> aEmissionLineColumnValues, List<TableColumnValueVM> aMinColumnValues, List<TableColumnValueVM> aMaxColumnValues, List<TableColumnValueVM> aAvgColumnValues, List<TableColumnValueVM> aAvgPeakWidthValues)
        {
            var noValueString = "---";
            var minString = noValueString;
            var maxString = noValueString;
            var avgString = noValueString;
            var avgPeakWidthString = noValueString;

            if (aSpectra.All(x => x.Error == null))
            {
                double emissonLineCCDAvgPeakWidth;
                
                if (aShowPixelUnit)
                {
                    emissonLineCCDAvgPeakWidth = aSpectra.Select(x => x.PeakWidthPX).ToArray().Average();
                }
                else
                {
                    // nm
                    emissonLineCCDAvgPeakWidth = aSpectra.Select(x =>
                    {
                        // Nanometre mode scales each width by the wavelength step between the peak
                        // pixel and the pixel before it. The truncated index is clamped to at
                        // least 1, so px - 1 is a valid index. Example: a peak at 500.7 gives px
                        // 500; if XData[500] is 600.10 and XData[499] is 600.05, a 3 px width
                        // becomes 0.15 nm.
                        var px = (int)x.PeakPixelPosition;
                        var arr = x.Spectrum.XData.Data;
                        px = Math.Max(1, Math.Min(arr.Length - 1, px));
                        var pixelWidthInNM = arr[px] - arr[px - 1];
                        return x.PeakWidthPX * pixelWidthInNM;
                    }).ToList().Average();
                }
                avgPeakWidthString = emissonLineCCDAvgPeakWidth.ToStringInvariant("F3");
            }

            var deviationConfigs = aShowBefore
                ? aSpectra.Select(x => x.DeviationBefore).ToList()
                : aSpectra.Select(x => x.DeviationAfter).ToList();

            // A single missing deviation leaves the whole row at "---" instead of computing over a
            // subset.
            if (deviationConfigs.All(x => x != null))
            {
                // calculate deviations
                var deviations = deviationConfigs.NotNull().ToList();

                MathStatistics.MinMax<double> minMax;
                double stdDev;

                if (aShowPixelUnit)
                {
                    minMax = (deviations.Select(x => x.DeviationCCDPixels)).ToArray().GetMinMax();
                    stdDev = (deviations.Select(x => x.DeviationCCDPixels)).ToArray().GetStdDev();
                }
                else
                {
                    minMax = (deviations.Select(x => x.DeviationNM)).ToArray().GetMinMax();
                    stdDev = (deviations.Select(x => x.DeviationNM)).ToArray().GetStdDev();
                }

                minString = minMax.Min.ToStringInvariant("F3");
                maxString = minMax.Max.ToStringInvariant("F3");
                avgString = stdDev.ToStringInvariant("F3");
            }

            aEmissionLineColumnValues.Add(new TableColumnValueVM(aHeader)
            {
                BackgroundColor = aHeaderColor
            });
            aMinColumnValues.Add(new TableColumnValueVM(minString));
            aMaxColumnValues.Add(new TableColumnValueVM(maxString));
            aAvgColumnValues.Add(new TableColumnValueVM(avgString));
            aAvgPeakWidthValues.Add(new TableColumnValueVM(avgPeakWidthString));
        }

        /// <summary>
        /// Sends the spectrum's wavelength axis and intensities to ExportRamanData, with the list
        /// caption as the name and a fixed argument of 532.
        /// </summary>
        private void copySpectrumToClipboard(ReportSpectrumVM aVM)
        {
            CalibrationSpectrumConfig config = aVM.Config;

            double[] wavns = config.Spectrum.XData.Data;
            float[] intens = config.Spectrum.YData.Data;

            ExportRamanData.ExportToClipboard(new ArbitrarySpacedRamanSpectrum(aVM.Caption, 532, wavns, intens), true);
        }

        /// <summary>
        /// Writes one tab-separated line per spectrum, in config order and with no header row. A
        /// missing deviation gives an empty field, because the null-conditional yields a null
        /// string and StringBuilder.Append adds nothing for it.
        /// </summary>
        private void exportCSVToClipboard()
        {
            string delim = "\t";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            currentConfig.Spectra.ForEach(x =>
            {
                // Each spectrum's SpecialInfo must be a CalibrationSpectrumSpecialInfoUHTSConfig;
                // for any other type the direct cast throws InvalidCastException.
                var specialInfoForUHTS = (CalibrationSpectrumSpecialInfoUHTSConfig)x.SpecialInfo;
                sb.Append(specialInfoForUHTS.StepperMotorPositionSteps);
                sb.Append(delim);
                sb.Append(x.EmissionLineNM.ToStringInvariant());
                sb.Append(delim);
                sb.Append(x.PeakPixelPosition.ToStringInvariant());
                sb.Append(delim);
                sb.Append(x.DeviationBefore?.DeviationCCDPixels.ToStringInvariant());
                sb.Append(delim);
                sb.Append(x.DeviationAfter?.DeviationCCDPixels.ToStringInvariant());
                sb.Append(delim);
                sb.Append(x.PeakWidthPX.ToStringInvariant());
                sb.Append(delim);
                sb.Append(x.PeakArea.ToStringInvariant());
                sb.AppendLine();
            });

            ClipboardHelper.SetTextOrShowException(sb.ToString());
        }
    }
}
