using System;
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
	/// <summary>
	/// ViewModel for the SampleList (Add Spectrum/Sample to Database)
	/// </summary>
	public class SampleListVM : VMBase
	{
		/// <summary>
		/// A list of the samples to show (To which the search spectra will be added).
		/// </summary>
		public List<SampleEntryVM> Samples
		{
			get { return samples; }
			set
			{
				if (samples != value)
				{
					samples = value;
					PropChanged(nameof(Samples));
				}
			}
		} private List<SampleEntryVM> samples = new List<SampleEntryVM>();

		/// <summary>
		/// Event that is triggered, when the selected sample is changed.
		/// </summary>
		public event Action OnSelectedSampleChanged;

		/// <summary>
		/// The currently selected sample.
		/// </summary>
		public SampleEntryVM SelectedSample
		{
			get { return selectedSample; }
			set
			{
				if (selectedSample != value)
				{
					if (selectedSample != null)
					{
						// Releases the previous sample's loaded spectra before switching, so only
						// one sample keeps its spectra in memory at a time.
						selectedSample.SampleEntry.CleanUpDatabaseSpectra(); // clean up all database spectra (when a new sample is selected the old one release all resources)
					}

					selectedSample = value;
					PropChanged(nameof(SelectedSample));

					// Spectra are loaded before OnSelectedSampleChanged fires, so subscribers can
					// read the new sample's spectra directly.
					selectedSample?.SampleEntry.LoadDatabaseSpectra();  // Load the spectra of the new sample (if a sample was selected at all)

					OnSelectedSampleChanged?.Invoke(); // trigger event after all values inside the vm were been set
				}
			}
		}
		private SampleEntryVM selectedSample;

		internal void ClearSampleSearchTextSilent()
		{
			sampleSearchText = null;
			// Only notifies the binding; OnSampleSearchTextChanged is not raised, so no filtering
			// runs.
			Changed(nameof(SampleSearchText)); //Custom Prop changed implementation. The event will not be called.
		}
		
		/// <summary>
		/// Event that is triggered, when the sample search text is changed.
		/// </summary>
		public event Action OnSampleSearchTextChanged;

		/// <summary>
		/// The search text for the sample list.
		/// </summary>
		public string SampleSearchText
		{
			get { return sampleSearchText; }
			set
			{
				if (sampleSearchText != value)
				{
					sampleSearchText = value;
					PropChanged(nameof(SampleSearchText));
					// Every change to the text refilters the list through SampleList, which also
					// resets the selection.
					OnSampleSearchTextChanged?.Invoke();
				}
			}
		}
		private string sampleSearchText;

		/// <summary>
		/// The sample count of the currently selected database.
		/// </summary>
		public int SampleCount
		{
			get { return sampleCount; }
			set
			{
				if (sampleCount != value)
				{
					sampleCount = value;
					PropChanged(nameof(SampleCount));
				}
			}
		}
		private int sampleCount;

		//COMMANDS
		public ActionCommand AddSelectedSpectrumCommand { get; set; }

		public ActionCommand AddAllSpectraCommand { get; set; }

		public ActionCommand<SampleEntryVM> DeleteSpectrumCommand { get; set; }

		public ActionCommand<SampleEntryVM> DeleteSampleCommand { get; set; }

		public ActionCommand SelectCategoriesCommand { get; set; }
	}
}
