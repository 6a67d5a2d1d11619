using static ElvoTra.TrueMatch.DataPreprocessing;
using ElvoTra.TrueMatch.Search.DatabaseSelection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.Base.UserManagement;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
	/// <summary>  
	/// SampleList for the "Add Sample View" (keyword: "Add Spectrum To Database")  
	/// </summary>  
	public class SampleList
	{
		#region Private Fields  

		/// <summary>  
		/// The ViewModel options used for generating the database samples. Determines which preprocessing steps will be performed before adding the spectra to the sample (e.g. "Use As Search Type").  
		/// The ViewModel is bound to the OptionsControl in the TrueMatchView. Constructor parameter.  
		/// </summary>  
		private readonly DatabaseAddOptionsVM addOptionsVM;

		/// <summary>  
		/// The database instance where the spectra will be stored. Set by SetSelectedDatabase().  
		/// </summary>   
		private DatabaseInstance selectedDatabaseOrNull;

		/// <summary>  
		/// The currently selected "Search Spectra". (The user can change these at this position - In this case just adding this data to the database)  
		/// </summary>  
		private SearchSpectra searchSpectraOrNull;

		/// <summary>  
		/// Is the currently selected database editable by the current user?  
		/// </summary>  
		private bool isModifyableDatabase;

		/// <summary>  
		/// ViewModel for the categories combobox, which is used to choose which samples will be visible in the sample list.   
		/// There, the user can choose multiple categories, only samples that are member of these categories will be in the list.  
		/// </summary>  
		private readonly DatabaseCategorySelectionListVM databaseCategorySelectionListVM = new DatabaseCategorySelectionListVM();

		#endregion

		/// <summary>  
		/// ViewModel for the Samplelist which encapsulates all visual information.  
		/// </summary>  
		public SampleListVM VM { get; }  // The VM, that is bound to the View  

		/// <summary>
		/// All Samples of the currently selected Database (Updated by UpdateSampleList())
		/// Only null if no Database selected.
		/// </summary>
		public List<SampleEntry> AllSamplesOfSelectedDatabaseOrNull { get; private set; }

		/// <summary>  
		/// Custom Event for the change of the "Selected Spectrum For Sample" In the SampleListView   
		/// </summary>  
		public event Action OnSelectedSampleOrSpectrumChanged; // This action comes from the SampleList (Add Spectrum to Database) class  

		/// <summary>  
		/// Custom Event for the change of the sample name
		/// </summary>  
		public event Action<SampleEntry> OnSampleNameChanged;

			/// <summary>
		/// Constructor, containing all Init options for this class.
		/// </summary>
		public SampleList(DatabaseAddOptionsVM aAddOptionsVM)
		{
			addOptionsVM = aAddOptionsVM;

			VM = new SampleListVM();

			VM.OnSampleSearchTextChanged += () => { filterSamplesBySearchText(); }; // If the user changed the sample search text, the sample list needs to be filtered

			// Init of the Commands =============
			VM.AddSelectedSpectrumCommand = new ActionCommand(() => addSelectedSpectrum(searchSpectraOrNull, selectedDatabaseOrNull), () => isModifyableDatabase && searchSpectraOrNull != null, UserRight.EditUnlockedDatabase);
			VM.AddAllSpectraCommand = new ActionCommand(() => addAllSpectra(searchSpectraOrNull, selectedDatabaseOrNull), () => searchSpectraOrNull != null && selectedDatabaseOrNull != null && searchSpectraOrNull.SearchSpectrumList.Count > 1 && isModifyableDatabase, UserRight.EditUnlockedDatabase);
			VM.DeleteSpectrumCommand = new ActionCommand<SampleEntryVM>((p) => deleteSpectrum(p), _ => isModifyableDatabase, UserRight.EditUnlockedDatabase);
			VM.DeleteSampleCommand = new ActionCommand<SampleEntryVM>((p) => deleteSample(p, selectedDatabaseOrNull), p => VM.SelectedSample != null && isModifyableDatabase, UserRight.EditUnlockedDatabase);
			VM.SelectCategoriesCommand = new ActionCommand(selectCategories, () => selectedDatabaseOrNull != null && selectedDatabaseOrNull.Database != null && databaseCategorySelectionListVM.HasCategories);
			// ==================================

			VM.OnSelectedSampleChanged += () =>  // LEAKCHECK OK: VM gets not destroyed at all (unless app gets closed) 
			{
				OnSelectedSampleOrSpectrumChanged?.Invoke();  // invoke event to say that the used spectrum has changed (other components need to react to this)
			};
		}

		/// <summary>  
		/// Gets called when the selected database has changed. Updates the datamodel and the corresponding VM.   
		/// </summary>  
		public void SetSelectedDatabase(DatabaseInstance aSelectedDatabaseOrNull)
		{
			// The flag is recomputed before anything else so every command's CanExecute sees the
			// new database's editability; a null database counts as not modifiable.
			isModifyableDatabase = aSelectedDatabaseOrNull?.IsModifiable ?? false;
			// The selected sample's ID is captured before the list is rebuilt, because
			// UpdateSampleList replaces every SampleEntryVM and the old object can no longer be
			// matched by reference.
			Guid? selectedSampleID = VM.SelectedSample?.SampleEntry.SampleID;

			selectedDatabaseOrNull = aSelectedDatabaseOrNull;

			// The search text is cleared without raising OnSampleSearchTextChanged, so the filter
			// does not run against the old database before the list is reloaded.
			VM.ClearSampleSearchTextSilent();
			// Categories must be reset before UpdateSampleList, since loading filters samples by
			// the categories marked UseCategoryForSearch; every category starts enabled.
			updateCategorySelectionVM(aSelectedDatabaseOrNull);
			UpdateSampleList();
			
			if(selectedSampleID != null )
			{
				// If the sample no longer exists in the new list, the selection left by the filter
				// step is kept.
				selectSampleByID(selectedSampleID.Value);  // Try to select the previously selected sample again
			}
		}

		/// <summary>
		/// Init the Category Selection in the Search Options with the one of the selected database
		/// </summary>
		/// <param name="aSelectedDatabaseOrNull"></param>
		private void updateCategorySelectionVM(DatabaseInstance aSelectedDatabaseOrNull)
		{
			if(aSelectedDatabaseOrNull != null)
			{
				databaseCategorySelectionListVM.AvailableCategories = aSelectedDatabaseOrNull.Categories.Select(x => new DatabaseCategoryEntryVM(x.ID, x.Name, x.Count) { UseCategoryForSearch = true }).ToList();
			}
			else
			{
				databaseCategorySelectionListVM.AvailableCategories = new List<DatabaseCategoryEntryVM>();
			}
		}

		/// <summary>  
		/// Gets called when the selected/used search spectrum changes.   
		/// </summary>  
		public void SetSearchSpectra(SearchSpectra aSearchSpectraOrNull)
		{
			searchSpectraOrNull = aSearchSpectraOrNull;
		}

		/// <summary>
		/// Rebuilds all samples from the database and refilters; with no database, or a database
		/// instance without a loaded Database, the list becomes null and the count becomes 0.
		/// </summary>
		public void UpdateSampleList()
		{
			if (selectedDatabaseOrNull != null && selectedDatabaseOrNull.Database != null) // do not update the list, if there is no database selected
			{
				AllSamplesOfSelectedDatabaseOrNull = createSamplesFromDatabaseShowProgress(selectedDatabaseOrNull, databaseCategorySelectionListVM);
				// Handlers are attached to the newly created entries on each reload; the old
				// entries are dropped with the old list.
				registerSampleChangedEvents(AllSamplesOfSelectedDatabaseOrNull);
			}
			else
			{
				AllSamplesOfSelectedDatabaseOrNull = null;
				VM.SelectedSample = null; // If no database has been selected, clear the selection here
			}

			VM.SampleCount = AllSamplesOfSelectedDatabaseOrNull?.Count ?? 0;
			// Filtering also resets the selection, so any caller that wants to keep a sample must
			// select it again afterwards.
			filterSamplesBySearchText();
		}

		/// <summary>  
		/// method to fill the meta data of every RamanSpectrumDB
		/// </summary>  
		/// <param name="aDatabaseInstance"></param>  
		private static List<SampleEntry> createSamplesFromDatabaseShowProgress(DatabaseInstance aDatabaseInstance, DatabaseCategorySelectionListVM aDatabaseCategorySelectionListVM)
		{
			List<SampleEntry> sampleList = new List<SampleEntry>();

			// The list is filled inside the progress task and read once it returns, so sorting
			// happens on the finished list.
			ProgressHelper.ShowRunTask("Loading Database Samples", aProgress =>
			{
				var samples = getAllSelectedSamples(aDatabaseCategorySelectionListVM, aDatabaseInstance, aProgress.Percentage, CancellationToken.None);
				ProgressReportSteps progressR = new ProgressReportSteps(samples.Count, aProgress.Percentage) { Text = "Loading Metadata ..." };
				foreach (var sample in samples)
				{
					var sampleEntry = new SampleEntry(sample);
					sampleList.Add(sampleEntry);
					progressR.AddToCurrentStep(1);
				}
			});

			// Sorted by name so the displayed order does not depend on the database's storage
			// order.
			sampleList = sampleList.OrderBy(x => x.SampleName).ToList();
			return sampleList;
		}

		private void registerSampleChangedEvents(List<SampleEntry> aAllSamplesOfSelectedDatabase)
		{
			foreach (var sample in aAllSamplesOfSelectedDatabase)
			{
				sample.SelectedSpectrumChanged += (s) =>
					{
						// Only changes to the sample currently on display are forwarded; changes
						// to other samples are ignored.
						if (VM.SelectedSample == s.VM)
						{  // check if the selected spectrum changed is displayed (else do nothing)
							OnSelectedSampleOrSpectrumChanged?.Invoke();
						}
					};

				

				sample.OnSampleNameChanged += () =>
				{
					OnSampleNameChanged?.Invoke(sample);
				};
			}
		}

		/// <summary>
		/// Called after the sample list has been modified.
		/// </summary>
		private void filterSamplesBySearchText()
		{
			// A null sample list gives an empty VM list rather than null, so bindings and
			// Samples.Count never see null.
			VM.Samples = filterSamplesOrNull(AllSamplesOfSelectedDatabaseOrNull, VM.SampleSearchText)?.Select(x => x.VM).ToList() ?? new List<SampleEntryVM>();
			// The selection is replaced on every filter pass: an empty search text selects
			// nothing, while a non-empty one selects the first match.
			VM.SelectedSample = getFirstSampleOrNull();
		}

		/// <summary>
		/// Filters the given list of samples according to the search text.
		/// </summary>
		/// <returns>A new list.</returns>
		private static List<SampleEntry> filterSamplesOrNull(List<SampleEntry> allSamplesOfSelectedDatabaseOrNull, string aSampleSearchText)
		{
			// With no search text, or only whitespace, the unfiltered list itself is returned
			// rather than a copy.
			var retList = allSamplesOfSelectedDatabaseOrNull;

			if (allSamplesOfSelectedDatabaseOrNull != null && !string.IsNullOrWhiteSpace(aSampleSearchText))
			{
				// The match is case-insensitive and checks the name as well as the sample
				// properties text, so searching for a property value finds the sample too.
				retList = allSamplesOfSelectedDatabaseOrNull.Where(aSample => aSample.SampleName.ContainsIgnoreCase(aSampleSearchText) ||
																			  aSample.SamplePropertiesAsStringForFiltering.ContainsIgnoreCase(aSampleSearchText))
															.ToList();
			}

			return retList;
		}

		private List<string> getAllSampleNames()
		{
			List<string> retList = new List<string>(); // init to empty list

			if (AllSamplesOfSelectedDatabaseOrNull != null) // maybe not loaded if there was no data in the DB
			{
				retList = AllSamplesOfSelectedDatabaseOrNull.Select(x => x.SampleName).ToList();  // select the Name from every item   
			}

			return retList;
		}

		private void selectSampleByID(Guid aSampleIDToSelect)
		{
			if (AllSamplesOfSelectedDatabaseOrNull != null)
			{
				var match = AllSamplesOfSelectedDatabaseOrNull.FirstOrNull(aSample => aSample.SampleID == aSampleIDToSelect);

				if (match != null)
				{
					VM.SelectedSample = match.VM;
				}
			}
		}

		private void selectCategories()
		{
			var view = new DatabaseCategorySelectionListView() { DataContext = databaseCategorySelectionListVM };
			DialogHelper.ShowDialog(view, "Select categories to show");

			// Reloads after the dialog closes, because the category choice changes which samples
			// getAllSelectedSamples returns.
			UpdateSampleList();
		}

		/// <summary>
		/// A sample is auto-selected only while a search text is entered; clearing the text leaves
		/// no selection.
		/// </summary>
		private SampleEntryVM getFirstSampleOrNull()
		{
			if (string.IsNullOrWhiteSpace(VM.SampleSearchText))
			{
				return null;
			}

			return VM.Samples?.FirstOrNull();
		}

		#region Delete Spectrum / Sample

		private void deleteSample(SampleEntryVM aSampleEntryVM, DatabaseInstance aDatabase)
		{
			if (DialogHelper.ShowOKCancel($"Really delete the Sample \"{aSampleEntryVM.SampleEntry.SampleName}\" and all its Spectra?", "Delete Sample?", ElvoTraDialogIcon.QuestionMark, ElvoTraDialogResult.OK) == ElvoTraDialogResult.Cancel)
			{
				return;
			}

			// The index is taken before the reload because the reload creates new VMs, and the old
			// entry would no longer be found in the list.
			var selectedSampleIndex = VM.Samples.IndexOf(aSampleEntryVM); // save the selected sample index before the update

			((IGetModifiableInterface<IModifiableRamanDatabase>)aDatabase.Database).GetModifiableInterface().RemoveSample(aSampleEntryVM.SampleEntry.SampleID);
			Logger.Log($"Deleted Sample \"{aSampleEntryVM.SampleEntry.SampleName}\" from Database \"{aDatabase.DatabaseName}\"");
			// The cache is reset before the reload so the list is not built from stale cached
			// data.
			aDatabase.Cache.Reset();
			UpdateSampleList();

			if (VM.Samples.Count == 0)
			{
				VM.SelectedSample = null;
			}
			else
			{
				// Clamps the saved index to the shorter list. For example, deleting the last of 5
				// samples leaves index 4, which is clamped to 3, the new last entry.
				selectedSampleIndex = Math.Max(0, Math.Min(VM.Samples.Count - 1, selectedSampleIndex)); // restore the selected sample after the update (trying to keep the list position)
				VM.SelectedSample = VM.Samples[selectedSampleIndex];
			}
		}

		private void deleteSpectrum(SampleEntryVM aSampleEntryVM)
		{
			if (DialogHelper.ShowOKCancel("Really delete selected Spectrum from the Sample ?", "Really Delete?", ElvoTraDialogIcon.QuestionMark, ElvoTraDialogResult.OK) != ElvoTraDialogResult.OK)
			{
				return;
			}

			// The sample itself stays in the list even after its last spectrum is deleted; only
			// the selected spectrum is removed.
			aSampleEntryVM.SampleEntry.DeleteSelectedSpectrumFromDB();

			OnSelectedSampleOrSpectrumChanged?.Invoke();
			selectedDatabaseOrNull?.Cache.Reset();
		}

		#endregion

		#region Adding Spectra to a Sample

		private void addSelectedSpectrum(SearchSpectra aSearchSpectra, DatabaseInstance aDatabaseInstance)
		{
			try
			{
				// The original, arbitrarily spaced spectrum is stored alongside a preprocessed
				// search version built from the add options.
				if (aSearchSpectra?.SelectedSearchSpectrumOrNull == null)
				{
					return;
				}
				var arbitrarySpectrum = aSearchSpectra.SelectedSearchSpectrumOrNull.OriginalSpectrumArbitrarySpaced; // "original spectrum" to save in the database
				var selectedSample = VM.SelectedSample?.SampleEntry;
				var searchSpectrum = SampleHelper.CreateSearchSpectrumOrThrow(arbitrarySpectrum, addOptionsVM); // "searching spectrum version"     
				// Either the selected sample is used or a new one is created after asking the
				// user; the existing names are passed so duplicates can be detected. Throws
				// OperationCanceledException if the user cancels.
				var sampleToAddSpectrum = SampleHelper.CreateNewSampleOrSelectedAskUserOrThrow(VM.SelectedSample?.SampleEntry, getAllSampleNames(), aSearchSpectra, aDatabaseInstance);

				SampleHelper.AddSpectrumToSample(arbitrarySpectrum, searchSpectrum, sampleToAddSpectrum);

				// A reload is needed only when a new sample was created; adding to the selected
				// sample leaves the list unchanged.
				if (selectedSample != sampleToAddSpectrum)
				{
					UpdateSampleList();
					selectSampleByID(sampleToAddSpectrum.SampleID); // Select new Sample
				}

				selectedDatabaseOrNull?.Cache.Reset();
				OnSelectedSampleOrSpectrumChanged?.Invoke();
			}
			catch (OperationCanceledException) { }  // User canceled adding spectra to the database
			catch (RangeTooSmallException)
			{
				DialogHelper.ShowInformation("Spectrum too small. Please select more pixels in the mask.");
			}
		}

		private void addAllSpectra(SearchSpectra aSearchSpectra, DatabaseInstance aDatabase)
		{
			// An empty mask means there is no region to add, so the user is stopped before any
			// confirmation is shown.
			if (!addOptionsVM.AddMaskVM.Mask.Ranges.Any())
			{
				DialogHelper.ShowInformation("Please define a spectral region to add.");
				return;
			}

			if (DialogHelper.ShowYesNo($"Really add all User Spectra to the Database \"{aDatabase.DatabaseName}\" ?","ElvoTra Question",ElvoTraDialogIcon.QuestionMark).IsNoOrCancel()) 
			{
				return;
			}

			if (SampleHelper.SampleNameExistsAndUserCancels(getAllSampleNames(), aSearchSpectra))
			{
				return;
			}

			string aErrorString = "";
			ProgressHelper.ShowRunTask("Adding Spectra to Database", aProgress =>
			{
				ProgressReportSteps progress = new ProgressReportSteps(aSearchSpectra.SearchSpectrumList.Count, aProgress.Percentage);

				// Spectra are grouped by the "RRUFFID" metadata string. Spectra that share an ID
				// become one sample, while spectra with no metadata, no key or a non-string value
				// fall into the null group.
				var grouped = aSearchSpectra.SearchSpectrumList.GroupBy(x =>
				{
					if (x.OriginalSpectrumArbitrarySpaced.MetaData == null)
						return null;

					if (!x.OriginalSpectrumArbitrarySpaced.MetaData.TryGetValue("RRUFFID", out var s))
						return null;

					return s as string;
				})
				.ToList();

				foreach (var group in grouped)
				{
					if (group.Key == null) //individual spectra (not belonging to a group)
					{
						// Each spectrum in the null group gets its own sample. A spectrum that is
						// too small is skipped with a warning instead of aborting the whole batch.
						foreach (var ss in group)
						{							
							try
							{
								SampleHelper.CreateSampleWithSearchSpectrum(ss, addOptionsVM, aDatabase);
							}
							catch (RangeTooSmallException)
							{
								aErrorString += $"Warning: Spectrum \"{ss.Caption}\" is too small ( < 4 Pixels ). Skipping.\n";
							}
							progress.AddToCurrentStep(1);

						}
					}
					else
					{
						var sampleID = group.Key;

						try
						{
							// A group that is too small is skipped as a whole, and progress still
							// advances by the group's full count, so the bar reaches 100%.
							SampleHelper.CreateSampleWithSearchSpectra(group, addOptionsVM, aDatabase);
						}
						catch (RangeTooSmallException)
						{
							aErrorString += $"Warning: Spectrum of Sample \"{sampleID}\" is too small ( < 4 Pixels ). Skipping.\n";
						}

						progress.AddToCurrentStep(group.Count());
					}
				}	
			});

			// The reset and reload run even if some spectra were skipped, because the others were
			// already written.
			aDatabase.Cache.Reset();
			if (aErrorString != "")
			{
				DialogHelper.ShowWarning($"The following problems occured while adding your spectra:\n\n{aErrorString}");
			}
			UpdateSampleList();
		}

		#endregion

		#region Sample filtering
		private static List<IRamanDatabaseSample> getAllSelectedSamples(DatabaseCategorySelectionListVM aListVM, DatabaseInstance aDatabaseInstance, IProgress<IProgressReportPercentage> aProgress, CancellationToken ct)
		{
			return aDatabaseInstance.Database
						.GetAllSamples(aProgress, ct)
						.ToList()
						.Where(aSample =>
						{
							var memberships = aSample.GetCategoryMembership();
							// A sample with null membership is always shown, whatever categories
							// are selected.
							if (memberships == null) return true;       // empty category -> include in "all" (NOTE: EMPTY CATEGORY!)

							// A sample is kept if it belongs to at least one enabled category; if
							// no category is enabled, every sample with memberships is hidden.
							return aListVM.AvailableCategories
										  .Where(ac => ac.UseCategoryForSearch)
										  .Any(c => memberships.Any(m => m.CategoryID == c.ID));
						})
						.ToList();
		}
		#endregion
	}
}
