/*
 * Wraps one database sample for the GUI, keeping its editable name, a filter string built from its
 * properties and a browsable list of its stored spectra. The constructor wires the name parameter
 * and the next/previous commands into SampleEntryVM, then builds the filter string.
 * LoadDatabaseSpectra fills two index-aligned lists (equidistant and arbitrary-spaced) and selects
 * the first pair. Navigation, deletion and updateVM all depend on that alignment and on the
 * current selection. Renaming writes through to the database, recaptions the loaded spectra and
 * raises OnSampleNameChanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
	/// <summary>
	/// Represents the configuration of a sample of a ElvoTra.TrueMatch.SampleLibrary as its GUI representation.
	/// </summary>
	public class SampleEntry
	{
		public SampleEntry(IRamanDatabaseSample aSample)
		{
			RamanDatabaseSample = aSample ?? throw new ArgumentNullException(nameof(aSample));
			SampleID = aSample.SampleInfo.SampleID;

			VM = new SampleEntryVM(this);

			VM.SampleName.Value = aSample.SampleInfo.SampleName;
			// The predicate returns false for null, empty or whitespace names, so a blank name is
			// never accepted.
			VM.SampleName.OnIsNewValueAllowed += (aNewValue) => !string.IsNullOrWhiteSpace(aNewValue);
			VM.SampleName.OnParameterChanged += () => sampleName_OnParameterChanged();
			// The second delegate enables the command only while a later spectrum exists; with
			// nothing selected the index is -1, so a non-empty list lets Next pick element 0.
			VM.NextSpectrumCommand = new ActionCommand(() => nextSpectrum(), () => databaseSpectra != null && getCurrentSpectrumIndex() < databaseSpectra.Count - 1);
			// The index must be at least 1, so Previous stays disabled with nothing selected (-1)
			// or with the first spectrum shown.
			VM.PreviousSpectrumCommand = new ActionCommand(() => previousSpectrum(), () => databaseSpectra != null && getCurrentSpectrumIndex() > 0);

			// RamanDatabaseSample must already be assigned here, because the filter string is read
			// from its property reader.
			UpdateSamplePropertiesForFiltering();
		}

		public SampleEntryVM VM { get; }

		/// <summary>
		/// The Guid that represents the database representation of this configuration. 
		/// </summary>
		public Guid SampleID { get; private set; }

		public event Action OnSampleNameChanged;

		/// <summary>
		/// The current sample in the database.
		/// </summary>
		public IRamanDatabaseSample RamanDatabaseSample { get; private set; }

		/// <summary>
		/// Returns the current name in sample name textbox.
		/// </summary>
		public string SampleName => VM.SampleName.Value ?? "New Sample";

		/// <summary>
		/// A string representation of all properties for a string filter search.
		/// </summary>
		public string SamplePropertiesAsStringForFiltering { get; private set; } = "";

		public event Action<SampleEntry> SelectedSpectrumChanged;


		private List<EquidistantRamanSpectrum> databaseSpectra = new List<EquidistantRamanSpectrum>();

		public bool HasDatabaseSpectra => databaseSpectra != null && databaseSpectra.Count > 0;


		private EquidistantRamanSpectrum selectedDatabaseSpectrumOrNull;
		private ArbitrarySpacedRamanSpectrumDB selectedDatabaseSpectrumArbOrNull;


		public EquidistantRamanSpectrum GetSelectedDatabaseSpectrumOrNull()
		{
			return selectedDatabaseSpectrumOrNull;
		}
		public ArbitrarySpacedRamanSpectrumDB GetSelectedDatabaseSpectrumArbOrNull()
		{
			return selectedDatabaseSpectrumArbOrNull;
		}

		/// <summary>
		/// Entries are appended as key, space, value with no separator between entries; numbers are
		/// formatted with the invariant culture, so 1.5 gives "1.5" on any locale, e.g. key "Temp"
		/// with 1.5 yields "Temp 1.5".
		/// </summary>
		public void UpdateSamplePropertiesForFiltering()
		{
			var properties = RamanDatabaseSample.GetPropertyReader().GetPropertiesAsObjects();

			SamplePropertiesAsStringForFiltering = "";
			properties.ForEach(x => SamplePropertiesAsStringForFiltering +=  x.Key + " " + Convert.ToString(x.Value, CultureInfo.InvariantCulture));
		}

		#region Database spectrum stuff
		private List<ArbitrarySpacedRamanSpectrumDB> databaseSpectraArb = new List<ArbitrarySpacedRamanSpectrumDB>();

		/// <summary>
		/// Replaces both lists with empty ones rather than null, so the count and index checks
		/// elsewhere keep working; the selected spectrum fields are left unchanged.
		/// </summary>
		public void CleanUpDatabaseSpectra()
		{
			databaseSpectra = new List<EquidistantRamanSpectrum>();
			databaseSpectraArb = new List<ArbitrarySpacedRamanSpectrumDB>();
			updateVM();
		}

		/// <summary>
		/// Needs a selected spectrum; after the delete the lists are reloaded from the database and
		/// the selection moves back to the first remaining spectrum.
		/// </summary>
		public void DeleteSelectedSpectrumFromDB()
		{
			RamanDatabaseSample.GetModifiableInterface().DeleteSpectrum(selectedDatabaseSpectrumOrNull.Identifier.SpectrumID);
			LoadDatabaseSpectra();
		}

		public void LoadDatabaseSpectra()
		{
			// A stored spectrum is kept only if both its equidistant search data and its
			// arbitrary-spaced original data exist; dropping incomplete pairs keeps the two lists
			// the same length and in the same order.
			var spectraPairs = RamanDatabaseSample.GetSpectra().Select(x => (Equi: x.GetSpectralDataOrNull(DatabaseSpectrumKind.EquidistantSearchSpectrum), Arb: x.GetSpectralDataOrNull(DatabaseSpectrumKind.ArbitrarySpacedOriginalSpectrum))).Where(x => x.Equi != null && x.Arb != null).ToList();
			databaseSpectra = spectraPairs.Select(x => (EquidistantRamanSpectrum)x.Equi).ToList();
			databaseSpectraArb = spectraPairs.Select(x => x.Arb as ArbitrarySpacedRamanSpectrumDB).ToList();
			selectFirstDatabaseSpectrumIfPresent();
			updateVM();
		}

		/// <summary>
		/// Pushes list state and the selected spectrum's wavelength and value count to the VM; the
		/// VM setters raise change notifications only when a value actually differs.
		/// </summary>
		private void updateVM()
		{
			updateVMIndexString();
			VM.HasDatabaseSpectra = databaseSpectra.Any();
			VM.HasMultipleDatabaseSpectra = databaseSpectra.Count > 1;

			if (selectedDatabaseSpectrumOrNull != null)
			{
				VM.SelectedDatabaseSpectrumExcitationWavelength = selectedDatabaseSpectrumOrNull.ExcitationWavelength;
				VM.SelectedDatabaseSpectrumNumValues = selectedDatabaseSpectrumOrNull.NumValues;
			}
		}

		private void updateVMIndexString()
		{
            if (selectedDatabaseSpectrumOrNull == null || databaseSpectra == null)
			{
                VM.SelectedIndexString = "";
				return;
			}

            // IndexOf is zero-based, so the third of five spectra shows as "3/5".
            var index = databaseSpectra.IndexOf(selectedDatabaseSpectrumOrNull) + 1;
            VM.SelectedIndexString = $"{index}/{databaseSpectra.Count}";
		}

		public bool ContainsDatabaseSpectrum(EquidistantRamanSpectrum selectedDatabaseSpectrum)
		{
	        return databaseSpectra.Contains(selectedDatabaseSpectrum);
		}

		#endregion Database spectrum stuff

		private void sampleName_OnParameterChanged()
		{
			var name = VM.SampleName.Value;
			RamanDatabaseSample.GetModifiableInterface().SetSampleName(name);
			// Every loaded equidistant spectrum takes the new name as its caption.
			databaseSpectra.ForEach(x => x.Caption = name);
			OnSampleNameChanged?.Invoke();
		}

		/// <summary>
		/// Relies on the command's enable check to keep index + 1 in range; the same index is read
		/// from both aligned lists.
		/// </summary>
		private void nextSpectrum()
		{
			var index = getCurrentSpectrumIndex() + 1;
			selectedDatabaseSpectrumOrNull = databaseSpectra[index];
			selectedDatabaseSpectrumArbOrNull = databaseSpectraArb[index];
			updateVM();
			SelectedSpectrumChanged?.Invoke(this);
		}

		private void previousSpectrum()
		{
			var index = getCurrentSpectrumIndex() - 1;
			selectedDatabaseSpectrumOrNull = databaseSpectra[index];
            selectedDatabaseSpectrumArbOrNull = databaseSpectraArb[index];
            updateVM();
            SelectedSpectrumChanged?.Invoke(this);
		}

		private int getCurrentSpectrumIndex()
		{
			if (databaseSpectra == null || selectedDatabaseSpectrumOrNull == null)
				return -1;

			return databaseSpectra.IndexOf(selectedDatabaseSpectrumOrNull);
		}

		private void selectFirstDatabaseSpectrumIfPresent()
		{
            if (databaseSpectra != null && databaseSpectra.Count > 0)
            {
                selectedDatabaseSpectrumOrNull = databaseSpectra[0];
                selectedDatabaseSpectrumArbOrNull = databaseSpectraArb[0];
            }
            else
            {
                selectedDatabaseSpectrumOrNull = null;
                selectedDatabaseSpectrumArbOrNull = null;
            }
		}

		public override string ToString()
		{
			return SampleName ?? base.ToString();
		}
	}

	/// <summary>
	/// View model for one SampleEntry: each property setter stores the value and calls PropChanged
	/// only when the value actually changes.
	/// </summary>
	public class SampleEntryVM : VMBase
	{
		public SampleEntryVM(SampleEntry aSampleEntry)
		{
			SampleEntry = aSampleEntry;
		}

		public SampleEntry SampleEntry { get; }

		public StringParameter SampleName { get; } = new StringParameter("Sample Name");

		/// <summary>
		/// Assigned by SampleEntry's constructor after this VM is created, so it is null until
		/// then.
		/// </summary>
		public ActionCommand NextSpectrumCommand { get; set; }

		public ActionCommand PreviousSpectrumCommand { get; set; }

		#region Properties for current database spectrum

		private string selectedIndexString;
        public string SelectedIndexString
		{
			get { return selectedIndexString; }
			set
			{
                if (selectedIndexString != value)
				{
                    selectedIndexString = value;
					PropChanged();
				}
			}
		}

		private bool hasDatabaseSpectra;
		public bool HasDatabaseSpectra
		{
			get => hasDatabaseSpectra;
			set
			{
				if (hasDatabaseSpectra != value)
				{
					hasDatabaseSpectra = value;
					PropChanged();
				}
			}
		}

		private bool hasMultipleDatabaseSpectra;
		public bool HasMultipleDatabaseSpectra
		{
			get => hasMultipleDatabaseSpectra;
			set
			{
				if (hasMultipleDatabaseSpectra != value)
				{
					hasMultipleDatabaseSpectra = value;
					PropChanged();
				}
			}
        }

		private double selectedDatabaseSpectrumExcitationWavelength;
		public double SelectedDatabaseSpectrumExcitationWavelength
		{
			get => selectedDatabaseSpectrumExcitationWavelength;
			set
			{
				if (selectedDatabaseSpectrumExcitationWavelength != value)
				{
					selectedDatabaseSpectrumExcitationWavelength = value;
					PropChanged();
				}
			}
		}

		private int selectedDatabaseSpectrumNumValues;
		public int SelectedDatabaseSpectrumNumValues
		{
			get => selectedDatabaseSpectrumNumValues;
			set
			{
				if (selectedDatabaseSpectrumNumValues != value)
				{
					selectedDatabaseSpectrumNumValues = value;
					PropChanged();
				}
            }
		}
        #endregion Properties for current database spectrum
    }
}
