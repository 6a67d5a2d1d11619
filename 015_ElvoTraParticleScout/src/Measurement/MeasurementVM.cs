/*
 * View model for the measurement screen that keeps the latest list of particle results and shows
 * one of them, chosen by a 1-based index parameter. SetResults replaces the list, updates the "n
 * of total" text and the index range, and may move the selection. Any change of the index calls
 * showSelectedResult, which fills the particle detail view model and the acquisition info.
 * Choosing a warning message selects the particle of the same name. The sort strategy parameter
 * writes each new value straight into the shared configuration.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.COM.MCA.MicroscopeState;
using ElvoTra.COM.Positioner;
using ElvoTra.COM.Sequencer;
using ElvoTra.COM.Sequencer.Autofocus;
using ElvoTra.COM.Sequencer.SingleSpectrum;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ParticleManager;

namespace ElvoTra.ParticleScout.Measurement {
	public class MeasurementVM : VMBase {
		private readonly Configuration config;
		private bool isVisible;
		private bool measurementOptionsPopupOpen;
		private ProgressPercentageVM progressVM = null;
		private List<ParticleAndResult> currentResults = new List<ParticleAndResult>();
		private MeasurementInfo selectedSpectrumAcquisitionInfo;
		private string particlesInfoString;

		/// <summary>
		/// 1-based position in currentResults; SetResults sets the range to 0..0 when the list is
		/// empty and to 1..Count otherwise.
		/// </summary>
		public IntParameter SelectedParticleIndex { get; } = new IntParameter("Selected Preview", 0, 0, 0);
		private ParticleDetailVM selectedParticleVM = new ParticleDetailVM();
		public Measurement.VM.MeasurementWarningDisplayerVM MeasurementWarningDisplayerVM { get; } = new Measurement.VM.MeasurementWarningDisplayerVM();

		public MeasurementVM(Configuration aConfig) {
			config = aConfig;
			// Every index change redraws the detail view, including the changes that SetResults
			// makes.
			SelectedParticleIndex.OnParameterChanged += () => SelectedParticleIndex_OnParameterChanged();
			this.SortListStrategy = new EnumParameter<SortListStrategy>("Sort Strategy", config.SortListStrategy);
			this.SortListStrategy.OnParameterChanged += () => SortListStrategy_OnParameterChanged();

			// Choosing a warning message jumps to the particle named in it.
			MeasurementWarningDisplayerVM.OnSelectedWarningMessageChanged += (aSelected) => this.updateSelectedParticle(aSelected);
		}

		public SyvoLiaComponentsVM ComponentsVM { get; set; }
		public Measurement.VM.MeasurementZStepperSettingsVM MeasurementZStepperSettingsVM { get; set; }
		public Measurement.VM.SpectrumProcessingVM SpectrumProcessingVM { get; set; }
		
		public ActionCommand StartMeasurementCommand { get; set; }
		public ActionCommand CancelMeasurementCommand { get; set; }

		public bool IsVisible {
			get => isVisible;
			set {
				if (isVisible != value) {
					isVisible = value;
					this.PropChanged(nameof(IsVisible));
				}
			}
		}

		public bool MeasurementOptionsPopupOpen {
			get => measurementOptionsPopupOpen;
			set {
				if (measurementOptionsPopupOpen != value) {
					measurementOptionsPopupOpen = value;
					this.PropChanged(nameof(MeasurementOptionsPopupOpen));
				}
			}
		}

		public EnumParameter<SortListStrategy> SortListStrategy { get; }
		private void SortListStrategy_OnParameterChanged() {
			config.SortListStrategy = this.SortListStrategy.Value;
		}

		public ProgressPercentageVM ProgressVM {
			get => progressVM;
			set {
				if (progressVM != value) {
					progressVM = value;
					this.PropChanged(nameof(ProgressVM));
				}
			}
		}


		public ParticleDetailVM SelectedParticleVM {
			get => selectedParticleVM;
			set {
				if (selectedParticleVM != value) {
					selectedParticleVM = value;
					this.PropChanged(nameof(SelectedParticleVM));
				}
			}
		}

		public MeasurementInfo SelectedSpectrumAcquisitionInfo {
			get => selectedSpectrumAcquisitionInfo;
			set {
				if (selectedSpectrumAcquisitionInfo != value) {
					selectedSpectrumAcquisitionInfo = value;
					this.PropChanged(nameof(SelectedSpectrumAcquisitionInfo));
				}
			}
		}

		public string ParticlesInfoString {
			get => particlesInfoString;
			set {
				if (particlesInfoString != value) {
					particlesInfoString = value;
					this.PropChanged(nameof(ParticlesInfoString));
				}
			}
		}


		/// <summary>
		/// Follows the newest result: if the user was viewing the last entry, or nothing yet, the
		/// selection moves to the new last entry. Otherwise the index and the shown detail are left
		/// as they are. Example: old list of 5 showing index 5, new list of 6, so the index becomes
		/// 6 and its change event redraws the view.
		/// </summary>
		internal void SetResults(List<ParticleAndResult> aNewResults, int aTotalCount) {
			// Must run before currentResults is replaced, because it compares the index against
			// the old count.
			bool isCurrentLast = isCurrentIndexLast();
			currentResults = aNewResults;

			int count = currentResults.Count;
			ParticlesInfoString = count.ToString() + " of " + aTotalCount.ToString();

			// An empty list clears both detail views and leaves no valid index.
			if (count == 0) {
				SelectedParticleIndex.SetMinMax(0, 0);
				SelectedParticleVM.ClearVM();
				MeasurementWarningDisplayerVM.ClearVM();
				return;
			}

			SelectedParticleIndex.SetMinMax(1, currentResults.Count);

			if (isCurrentLast) {
				// If the index already equals the new count (e.g. 5 results replaced by 5),
				// setting it would not raise a change, so the new data is shown directly.
				if (SelectedParticleIndex.Value != currentResults.Count) {
					SelectedParticleIndex.Value = currentResults.Count;
				} else {
					showSelectedResult();
				}
			}
		}

		/// <summary>
		/// An index value of 0 gives -1 and counts as "last", so the first results to arrive get
		/// selected.
		/// </summary>
		private bool isCurrentIndexLast() {
			int currentIndex = SelectedParticleIndex.Value - 1;
			return currentIndex == -1 || currentIndex == currentResults.Count - 1;
		}

		private void SelectedParticleIndex_OnParameterChanged() {
			showSelectedResult();
		}

		private void showSelectedResult() {
			if (currentResults == null || currentResults.Count == 0) {
				SelectedParticleVM.ClearVM();
				MeasurementWarningDisplayerVM.ClearVM();
				SelectedSpectrumAcquisitionInfo = null;
				return;
			}

			// Converts the 1-based index to a list position; the index must lie within 1..Count,
			// as SetMinMax arranges.
			ParticleAndResult selectedResult = currentResults[SelectedParticleIndex.Value - 1];
			SelectedParticleVM.UpdateVM(selectedResult.Particle, selectedResult.SpectrumOrNull, null);
			SelectedSpectrumAcquisitionInfo = selectedResult.MeasurementInfo;
		}

		/// <summary>
		/// Looks the particle up by name; with duplicate names the first match wins. Find and
		/// FindIndex use the same predicate, so they point to the same entry. The detail view is
		/// updated here directly, and the index is then set through ValueSilent rather than Value.
		/// </summary>
		private void updateSelectedParticle(Measurement.VM.MeasurementWarningMessageVM aSelected) {
			string name = aSelected.ParticleName;
					
			ParticleAndResult pR = currentResults.Find(x => x.Particle.Name == name);
			int index = currentResults.FindIndex(x => x.Particle.Name == name);
			if (pR == null || index == -1) {
				return;
			}

			SelectedParticleVM.UpdateVM(pR.Particle, pR.SpectrumOrNull, null);
			SelectedSpectrumAcquisitionInfo = pR.MeasurementInfo;
			SelectedParticleIndex.ValueSilent = index + 1;
		}
	}
}
