/*
 * Compares the selected search spectrum with one selected database spectrum, shows a single HQI
 * score with optional shift correction, and can export that comparison as a PDF report. The two
 * setters only store their inputs. The score is recomputed when UpdateHQI runs, either called from
 * outside or triggered by a change of the HQI algorithm or shift-correction parameter. The last
 * HQI and shift result are kept in fields and reused by the export.
 */
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
	public class SingleComparison
	{
		private readonly DatabaseManager databaseManager;
		private readonly DatabaseAddOptionsVM addOptionsVM; 

		private EquidistantRamanSpectrum selectedDatabaseSpectrumOrNull;
		private SearchSpectra searchSpectraOrNull;

		private double? currentHQIOrNull;
		private Shift.Result currentShiftResultOrNull;


		public SingleComparison(DatabaseManager aDatabaseManager, DatabaseAddOptionsVM aAddOptionsVM)
		{
			databaseManager = aDatabaseManager;
			addOptionsVM = aAddOptionsVM;
			VM = new SingleComparisonVM();

			// Export is enabled only when both spectra are set and a score text exists, so it
			// depends on a previous UpdateHQI call.
			VM.ExportSingleComparisonCommand = new ActionCommand(() => exportSingleComparison(), () => selectedDatabaseSpectrumOrNull != null && searchSpectraOrNull?.SelectedSearchSpectrumOrNull != null && VM.CurrentHQIText != null);

			VM.HQIAlgorithm.OnParameterChanged += () => UpdateHQI();
			VM.UseShiftCorrection.OnParameterChanged += () => UpdateHQI();
		}

		public SingleComparisonVM VM { get; }

		public void SetSearchSpectra(SearchSpectra aSearchSpectraOrNull)
		{
			searchSpectraOrNull = aSearchSpectraOrNull;
		}

		public void UpdateHQI()
		{
			calculate();

			// A null HQI (missing spectra or no overlap) clears the text, which also disables
			// export; otherwise one decimal is shown, e.g. 87.26 gives "Current HQI: 87.3".
			VM.CurrentHQIText = currentHQIOrNull == null ? null : "Current HQI: " + currentHQIOrNull.Value.ToStringInvariant("F1");
			VM.BestShiftText = currentShiftResultOrNull?.InfoText;
		}
		private void calculate()
		{
			// Both results are reset first, so a failed precondition or a missing overlap leaves
			// null instead of a stale score.
			currentShiftResultOrNull = null;
			currentHQIOrNull = null;

			if (selectedDatabaseSpectrumOrNull != null && searchSpectraOrNull?.SelectedSearchSpectrumOrNull != null)
			{
				var preprocessedSearchSpectrum = PreprocessingCache.CalculateWithoutConsiderOptimize(addOptionsVM, searchSpectraOrNull.SelectedSearchSpectrumOrNull.OriginalSpectrumArbitrarySpaced);
				var overlap = Overlap.CalculateOverlapOrNull(preprocessedSearchSpectrum, selectedDatabaseSpectrumOrNull);
				if (overlap != null)
				{
					var opRef = overlap.ReferenceData;
					float[] aDatabaseSpectrumMapped = overlap.Data[0];

					double HQI(float[] aSearchSpectrumMappedWithOrWithoutShift, Shift.HQIInfo aHQIInfo = null)
					{
						if (VM.HQIAlgorithm.Value != HQIKind.PearsonsCorrelation)
						{  // the other HQIs always need to be scaled
							// Scaling changes the passed array in place; Pearson's correlation
							// skips it because that measure does not depend on scale.
							SimpleFactorCorrection.FitArrayToAnotherInplace(aSearchSpectrumMappedWithOrWithoutShift, aDatabaseSpectrumMapped);
						}

						return HQICalculation.CalculateHQI(aSearchSpectrumMappedWithOrWithoutShift, aDatabaseSpectrumMapped, VM.HQIAlgorithm.Value);
					}

					if (VM.UseShiftCorrection.Value)
					{		
						// The local HQI function, the reference data and the overlap
						// transformation are handed over; the returned BestHQI becomes the current
						// score.
						currentShiftResultOrNull = Shift.CalculateBestShift(HQI, opRef, overlap.Transformation);
						currentHQIOrNull = currentShiftResultOrNull.BestHQI;
					}
					else
					{
						// Without shift correction the reference data is scored directly, and for
						// non-Pearson algorithms opRef itself is rescaled.
						currentHQIOrNull = HQI(opRef);
					}
				}
			}
		}

		public void SetSelectedDatabaseSpectrum(ElvoTra.TrueMatch.Contracts.EquidistantRamanSpectrum aSelectedDatabaseSpectrumOrNull)
		{
			selectedDatabaseSpectrumOrNull = aSelectedDatabaseSpectrumOrNull;
		}

		private void exportSingleComparison()
		{
			var view = new ReportSettingsView();

			var vm = new ReportSettings(new ReportSettingsConfig());
			view.DataContext = vm.VM;

			var createReportOption = new ElvoTraDialogResult("Create Report");
			var options = new ElvoTraDialogResults(createReportOption, ElvoTraDialogResult.Cancel);

			var r = DialogHelper.ShowDialog(view, "Create PDF Report - Settings", options, focus: DialogHelper.FocusKind.UseFirstInteliligentFocusExceptTextbox, staticLikeID: nameof(exportSingleComparison));
			if (r.IsNoOrCancel())
				return;

			// The report reuses the HQI and shift from the last calculation instead of recomputing
			// them; only the search spectrum is preprocessed again.
			var aResult = new SearchResultVM(selectedDatabaseSpectrumOrNull);
			aResult.HQI = currentHQIOrNull;
			aResult.ShiftResultOrNull = currentShiftResultOrNull;

			var preprocessedSearchSpectrum = PreprocessingCache.CalculateWithoutConsiderOptimize(addOptionsVM, searchSpectraOrNull.SelectedSearchSpectrumOrNull.OriginalSpectrumArbitrarySpaced);
			PDFReportTrueMatch.ExportSingleComparison(databaseManager, preprocessedSearchSpectrum, selectedDatabaseSpectrumOrNull, aResult, VM.HQIAlgorithm.Value, vm);
		}

	}
}
