/*
 * Holds the state bound by the Acton check panel: editable Offset and GAdjust, a progress text, a
 * running flag, a live last-spectrum graph and a list of result entries, newest first. Editing
 * either value sets ValuesChanged, which the owner's command predicates read. DummyActonCheckVM
 * fills in sample progress and results.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
	public class ActonCheckVM : VMBase
	{
		public IntParameter Offset { get; } = new IntParameter("Offset");
		public IntParameter GAdjust { get; } = new IntParameter("GAdjust");

		/// <summary>
		/// A plain field with no change notification; command state refreshes only through command
		/// requery.
		/// </summary>
		public bool ValuesChanged = false;


		public readonly DisplaySpectrum LastSpectrum = new DisplaySpectrum();
		public GraphViewerVM LastSpectrumGraphViewerVM { get; } = new GraphViewerVM();

		public ActonCheckVM()
		{
			// Any edit marks the values as unsaved; only the owner clears the flag again.
			Offset   .OnParameterChanged += () => ValuesChanged = true;
			GAdjust  .OnParameterChanged += () => ValuesChanged = true;
			LastSpectrumGraphViewerVM.DataSeriesList.Add(LastSpectrum);
			LastSpectrumGraphViewerVM.XAxisTitle = "Wavelength [nm]";
			LastSpectrumGraphViewerVM.YAxisTitle = "CCD Counts";
			resultList = Enumerable.Empty<ActonCheckResultVM>();
		}

		public ActionCommand WriteToEEPROMCommand { get; set; }
		public ActionCommand StartCheckMeasurementCommand { get; set; }
		public ActionCommand CancelCommand { get; set; }
		public ActionCommand UndoValuesCommand { get; set; }

		private string progressString = null;
		public string ProgressString
		{
			get => progressString;
			set
			{
				if (progressString != value)
				{
					progressString = value;
					PropChanged();
				}
			}
		}

		private bool checkRunning;
		public bool CheckRunning
		{
			get => checkRunning;
			set
			{
				if (checkRunning != value)
				{
					checkRunning = value;
					PropChanged();
				}
			}
		}

		private IEnumerable<ActonCheckResultVM> resultList = new List<ActonCheckResultVM>();
		public IEnumerable<ActonCheckResultVM> ResultList
		{
			get => resultList;
			set
			{
				// Reference comparison: mutating the current list in place raises no notification,
				// so callers assign a new sequence.
				if (resultList != value)
				{
					resultList = value;
					PropChanged();
				}
			}
		}
	}

	class DummyActonCheckVM : ActonCheckVM
	{
		public DummyActonCheckVM()
		{
			ProgressString = "Starting ...";

			var entry = new ActonCheckResultVM();
			// Five sample error points plotted against wavelengths 1 to 5.
			var errorData = new SpectrumWithCaption(new float[] { 2.0f, 5.0f, 3.0f, 4.0f, 7.0f }, new double[] { 1, 2, 3, 4, 5 });
			entry.Info = "Es ist = so weil es ein langer string ist\nEs ist2 = so2\nEs ist3 = so3";
			entry.RamanDataErrors.Spectrum = errorData;
			// Both list items are the same instance.
			ResultList = new List<ActonCheckResultVM> { entry, entry };
		}
	}

	public class ActonCheckResultVM : VMBase
	{
		public readonly DisplaySpectrum RamanDataErrors = new DisplaySpectrum();
		public readonly DisplaySpectrum RamanDataRegression = new DisplaySpectrum();
		public string Info { get; set; }
		public GraphViewerVM GraphViewerVM { get; } = new GraphViewerVM();

		public ActonCheckResultVM()
		{
			GraphViewerVM.XAxisTitle = "Wavelength [nm]";
			GraphViewerVM.YAxisTitle = "Error [Pixel]";
			GraphViewerVM.DataSeriesList.Add(RamanDataErrors);
			GraphViewerVM.DataSeriesList.Add(RamanDataRegression);
			// Errors and regression share one graph with the SameY mode.
			GraphViewerVM.InitialYAxisMode = YAxisMode.SameY;
		}
	}
}
