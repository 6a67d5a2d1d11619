/*
 * Keeps the project's particles sorted, filtered, flagged and selected, and mirrors that state
 * into the view models. Project particle events enter through particlesChanged, which decides by
 * event kind whether to re-sort and re-filter or only refresh counts, flags, selection and the
 * detail view. Sorting always runs before filtering, because the filter works on sortedParticles.
 * Flag and selection changes from FlagChanger and SelectionChanger are sent back out as project
 * events, so they return through particlesChanged. OnFilteredOrFlaggedParticlesChanged tells the
 * outside when the visible or flagged set may have changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Formula;
using ElvoTra.ParticleScout.ParticleManager.SpectrumPropertyCalculator;

namespace ElvoTra.ParticleScout.ParticleManager
{
	public class ParticleManager
	{
		private readonly IProjectDataAndLogic projectData;
		private readonly ParticleFilterCombined particleFilterCombined;
		/// <summary>
		/// All project particles in the current sort order; null until the first sort.
		/// </summary>
		private List<Particle> sortedParticles;
		/// <summary>
		/// The sorted particles that pass the active filter, or a separate list copied from
		/// sortedParticles when no filter is active; null until the first sort.
		/// </summary>
		private List<Particle> filteredAndSortedParticles;
		/// <summary>
		/// Reentry guard for particlesChanged.
		/// </summary>
		private bool aUpdatingContent;

		public event Action OnFilteredOrFlaggedParticlesChanged;

		public ParticleManagerVM VM { get; } = new ParticleManagerVM();

		/// <summary>
		/// Order matters here: empty quick filters are replaced with defaults before
		/// ParticleFilterCombined receives the configuration, and all handlers are attached before
		/// the first particlesChanged call.
		/// </summary>
		public ParticleManager(bool isDemoMode, IProjectDataAndLogic aProjectData, QuickFilterConfiguration aQuickFilterConfig)
		{
			this.projectData = aProjectData;

			checkDefaultQuickFilters(aQuickFilterConfig);

			this.VM.DemoMode = isDemoMode;

			this.FlagChanger = new FlagChanger();
			this.SelectionChanger = new SelectionChanger();

			this.particleFilterCombined = new ParticleFilterCombined(aQuickFilterConfig, this.FlagChanger);
			this.particleFilterCombined.OnFilterExpressionChanged += this.onFilterExpressionChanged;

			var particleManagerActionsVM = this.createParticleManagerActionsVM();

			this.VM.ParticleListCombinedVM.FlagChangerVM = this.FlagChanger.VM;
			this.VM.ParticleListCombinedVM.SelectionChangerVM = this.SelectionChanger.VM;
			this.VM.ParticleListCombinedVM.ParticleFilterCombinedVM = this.particleFilterCombined.VM;
			this.VM.ParticleListCombinedVM.ParticleManagerActionsVM = particleManagerActionsVM;
			this.VM.ParticleListCombinedVM.SelectPreviousGroupParticleCommand =
				new ActionCommand(() => this.selectPreviousGroupParticle());
			this.VM.ParticleListCombinedVM.SelectNextGroupParticleCommand = new ActionCommand(() => this.selectNextGroupParticle());

			this.VM.ParticleManagerActionsVM = particleManagerActionsVM;

			this.FlagChanger.OnFlaggingChanged += () => this.sendFlaggingChanged();
			this.SelectionChanger.OnSelectionChanged += () => this.sendSelectionChanged();
			this.VM.ParticleListCombinedVM.ParticleListVM.OnSelectionChanged += () => this.putVMSelectionToSelectionChanger();

			this.projectData.OnParticlesChanged += e => this.particlesChanged(e);

			// An already loaded project is processed at once as a list change; an empty one waits
			// for OnParticlesChanged.
			if (this.projectData.ParticleList.Count > 0)
			{
				this.particlesChanged(ParticlesChangedEventArgs.CreateListChanged());
			}

			this.updateShowSelectPreviousNextGroupParticleButtons();

			// A change in spectrum preprocessing redraws the selected particle's detail view and
			// tells every list item that its spectrum changed.
			SpectrumPreProcessingForDisplay.OnChanged += () =>
			{
				this.updateSingleSelectedParticleVM();
				this.VM.ParticleListCombinedVM.ParticleListVM.ParticleVMs.ForEach(x => x.Changed("Spectrum"));
			};
		}

		public FlagChanger FlagChanger { get; }
		public SelectionChanger SelectionChanger { get; }

		/// <summary>
		/// Intersect keeps the order of sortedParticles, so the result is the flagged particles in
		/// sort order. Example: sorted {C,A,B} with flagged {A,C} gives {C,A}.
		/// </summary>
		public List<Particle> GetSortedAndFlaggedParticleList()
		{
			if (this.sortedParticles == null || this.FlagChanger.FlaggedParticles == null)
			{
				return new List<Particle>();
			}

			return this.sortedParticles.Intersect(this.FlagChanger.FlaggedParticles).ToList();
		}

		public void NewProject()
		{
			this.VM.ParticleListCombinedVM.ParticleListVM.ScrollToTop();
		}

		public void NavigateAway()
		{
			this.particleFilterCombined.Deinitialize();
		}

		/// <summary>
		/// Flagged particles come first, and Distinct keeps first occurrences, so filtered
		/// particles that are not flagged follow in sort order.
		/// </summary>
		public List<Particle> GetFilteredOrFlaggedParticles()
		{
			if (this.filteredAndSortedParticles == null)
			{
				return new List<Particle>();
			}

			// result is a copy of the FlagChanger's list (FlaggedParticles returns one), so
			// AddRange leaves the flags untouched. Example: flagged {A} plus filtered {A,B} gives {A,B}.
			var result = this.FlagChanger.FlaggedParticles;
			if (result == null)
			{
				return new List<Particle>();
			}

			result.AddRange(this.filteredAndSortedParticles);
			result = result.Distinct().ToList();

			return result;
		}

		public void SelectOnly(Particle aParticle)
		{
			this.SelectionChanger.SelectOnly(aParticle);
		}

		private ParticleManagerActionsVM createParticleManagerActionsVM()
		{
			return new ParticleManagerActionsVM
			{
				CalculateSpectrumPropertiesCommand = new ActionCommand(() =>
				{
					if (!this.projectData.ParticleList.Any(x => x.HasSpectrum))
					{
						DialogHelper.ShowInformation("Please measure spectra first");
						return;
					}

					if (!this.FlagChanger.FlaggedParticles.Any(x => x.HasSpectrum))
					{
						if (DialogHelper.ShowOKCancel(
							"No particle with spectrum is flagged.\n\nFlag all particles with spectrum?",
							"ElvoTra Question", ElvoTraDialogIcon.Question).IsNoOrCancel())
						{
							return;
						}

						this.FlagChanger.AddFlags(this.projectData.ParticleList.Where(x => x.HasSpectrum).ToList());
					}

					CalculatorDisplayer.ShowSpectrumPropertyCalculator(this.FlagChanger.FlaggedParticles);
					this.sendParticlePropertiesChanged();
				}),
				DefineCustomMaterialCommand = new ActionCommand(() =>
				{
					DefineCustomMaterialHelper.DefineCustomMaterial(this.SelectionChanger.SelectedParticles);
					this.sendParticlePropertiesChanged();
				}, () => DefineCustomMaterialHelper.CanDefineCustomMaterial(this.SelectionChanger.SelectedParticles)),
				DeleteSelectedParticlesCommand = new ActionCommand(() => DeleteHelper.DeleteSelectedParticles(this.SelectionChanger.SelectedParticles, this.projectData),
					() => DeleteHelper.CanDeleteSelectedParticles(this.SelectionChanger.SelectedParticles)),
				DeleteSelectedSpectraCommand = new ActionCommand(() =>
				{
					DeleteHelper.DeleteSelectedSpectra(this.SelectionChanger.SelectedParticles);
					this.sendParticlePropertiesChanged();
				}, () => DeleteHelper.CanDeleteSelectedSpectra(this.SelectionChanger.SelectedParticles)),
				DeleteSelectedMaterialCommand = new ActionCommand(() =>
				{
					DeleteHelper.DeleteSelectedMaterial(this.SelectionChanger.SelectedParticles);
					this.sendParticlePropertiesChanged();
				}, () => DeleteHelper.CanDeleteSelectedMaterial(this.SelectionChanger.SelectedParticles))
			};
		}

		/// <summary>
		/// The previous and next group buttons are shown only when the current sort comparer is
		/// groupable.
		/// </summary>
		private void updateShowSelectPreviousNextGroupParticleButtons()
		{
			var showSelectPreviousNextGroupParticleButtons =
				SortComparerProvider.IsGroupable(this.VM.ParticleListCombinedVM.SortSettingsVM.CurrentSettings.Comparer);
			this.VM.ParticleListCombinedVM.ShowSelectPreviousNextGroupParticleButtons = showSelectPreviousNextGroupParticleButtons;
		}

		/// <summary>
		/// Particles count as one group while their DetailInfo is equal, in list order. Without a
		/// single selection, null is passed as the starting item, and the selection changes only
		/// when an item is returned.
		/// </summary>
		private void selectNextGroupParticle()
		{
			var selectedParticle = this.getSingleSelectedParticleVMOrNull();
			var newSelectedParticle = this.VM.ParticleListCombinedVM.ParticleListVM.ParticleVMs.GetNextItemWithDifferentValueOrLast(
				selectedParticle,
				x => x?.DetailInfo);
			if (newSelectedParticle != null)
			{
				this.SelectionChanger.SelectOnly(newSelectedParticle.Particle);
			}
		}

		private void selectPreviousGroupParticle()
		{
			var selectedParticle = this.getSingleSelectedParticleVMOrNull();
			var newSelectedParticle = this.VM.ParticleListCombinedVM.ParticleListVM.ParticleVMs.GetPreviousFirstItemWithDifferentValueOrFirst(
				selectedParticle,
				x => x?.DetailInfo);
			if (newSelectedParticle != null)
			{
				this.SelectionChanger.SelectOnly(newSelectedParticle.Particle);
			}
		}

		private ParticleVM getSingleSelectedParticleVMOrNull()
		{
			var selectedParticles = this.VM.ParticleListCombinedVM.ParticleListVM.SelectedParticleVMs;
			// Gives null when there is no selection or more than one.
			return selectedParticles?.Count == 1 ? selectedParticles.First() : null;
		}

		private void sendFlaggingChanged()
		{
			this.projectData.SendParticlesChangedEvent(ParticlesChangedEventArgs.CreateFlagsChanged());
		}

		/// <summary>
		/// The list view model gets the new selection before the project event goes out, so
		/// listeners see a list that is already updated.
		/// </summary>
		private void sendSelectionChanged()
		{
			this.VM.ParticleListCombinedVM.ParticleListVM.SetSelection(this.SelectionChanger.SelectedParticles);

			this.projectData.SendParticlesChangedEvent(ParticlesChangedEventArgs.CreateSelectionChanged());
		}

		private void sendParticlePropertiesChanged()
		{
			this.projectData.SendParticlesChangedEvent(ParticlesChangedEventArgs.CreateParticlePropertiesChanged());
		}

		/// <summary>
		/// Changes the caller's configuration in place: an empty filter list is replaced by all
		/// default quick filters.
		/// </summary>
		private static void checkDefaultQuickFilters(QuickFilterConfiguration aQuickFilterConfig)
		{
			if (!aQuickFilterConfig.Filters.Any())
			{
				aQuickFilterConfig.Filters = DefaultQuickFilterCreator.CreateAll().ToList();
			}
		}

		/// <summary>
		/// When the list view model has no selection collection, the selection is set to empty.
		/// </summary>
		private void putVMSelectionToSelectionChanger()
		{
			var vMs = this.VM.ParticleListCombinedVM.ParticleListVM.SelectedParticleVMs;
			if (vMs == null)
			{
				this.SelectionChanger.SelectOnly(new List<Particle>());
				return;
			}

#pragma warning disable SA1117 // Parameters should be on same line or separate lines
			this.SelectionChanger.SelectOnly(vMs.Select(x => x.Particle).ToList());
#pragma warning restore SA1117 // Parameters should be on same line or separate lines
		}

		private void onFilterExpressionChanged()
		{
			this.sortAndFilterParticlesAndSendToComponents();
		}

		/// <summary>
		/// Comparers come from the first particle, so an empty project keeps the old ones. The
		/// handler is removed while they are replaced, so any settings change raised during the
		/// update does not re-sort. Removing before adding also keeps exactly one subscription
		/// across repeated calls.
		/// </summary>
		private void updateSortComparers()
		{
			var particle = this.projectData.ParticleList.FirstOrNull();

			if (particle != null)
			{
				var allSortComparers = SortComparerProvider.GetAllComparers(particle);

				this.VM.ParticleListCombinedVM.SortSettingsVM.OnSettingsChanged -= this.sortSettingsChanged;
				this.VM.ParticleListCombinedVM.SortSettingsVM.UpdateSortComparers(allSortComparers);
				this.VM.ParticleListCombinedVM.SortSettingsVM.OnSettingsChanged += this.sortSettingsChanged;
			}
		}

		private void sortSettingsChanged()
		{
			this.sortAndFilterParticlesAndSendToComponents();
			this.updateShowSelectPreviousNextGroupParticleButtons();
		}

		/// <summary>
		/// The selection is cleared only when the membership of the visible set changes, ignoring
		/// order. Example: a pure re-sort of {A,B} to {B,A} keeps the selection, while a filter
		/// that gives {A} clears it. On the first run the old list is null, so nothing is cleared.
		/// </summary>
		private void sortAndFilterParticlesAndSendToComponents()
		{
			var oldFilteredAndSortedParticles = this.filteredAndSortedParticles;
			this.sortParticles();
			this.filterParticles();

			if (oldFilteredAndSortedParticles != null && this.filteredAndSortedParticles != null &&
				!oldFilteredAndSortedParticles.EqualsIgnoreOrder(this.filteredAndSortedParticles))
			{
				this.SelectionChanger.SelectNone();
			}

			this.sendParticleListToComponents();
		}

		/// <summary>
		/// The list view model and SelectionChanger get the same list, or an empty one in place of
		/// null, before listeners are notified.
		/// </summary>
		private void sendParticleListToComponents()
		{
			var sortSettings = this.VM.ParticleListCombinedVM.SortSettingsVM.CurrentSettings;

			this.VM.ParticleListCombinedVM.ParticleListVM.SetParticleList(this.filteredAndSortedParticles ?? new List<Particle>(),
				sortSettings);
			this.SelectionChanger.SetParticleList(this.filteredAndSortedParticles ?? new List<Particle>());

			this.filteredOrFlaggedParticlesChanged();
		}

		/// <summary>
		/// A filter is applied only when the current parser is an ExpressionParserFilter. In either
		/// case the visible count is set from the result.
		/// </summary>
		private void filterParticles()
		{
			if (this.particleFilterCombined.CurrentParserOrNull is ExpressionParserFilter filter)
			{
				this.filteredAndSortedParticles = filter.FilterAll(this.sortedParticles ?? new List<Particle>());
				this.VM.ParticleListCombinedVM.ParticleListVM.FilterActive = true;
			}
			else
			{
				this.filteredAndSortedParticles = this.sortedParticles?.ToList() ?? new List<Particle>();
				this.VM.ParticleListCombinedVM.ParticleListVM.FilterActive = false;
			}

			this.VM.ParticleListCombinedVM.ParticleListVM.VisibleParticlesCount = this.filteredAndSortedParticles.Count;
		}

		private void sortParticles()
		{
			var sortSettings = this.VM.ParticleListCombinedVM.SortSettingsVM.CurrentSettings;

			this.sortedParticles = SortParticlesHelper.SortParticles(this.projectData.ParticleList, sortSettings);
		}

		/// <summary>
		/// A call that arrives while one is running returns at once. The finally block resets the
		/// flag even when an update throws.
		/// </summary>
		private void particlesChanged(ParticlesChangedEventArgs aEventArgs)
		{
			if (this.aUpdatingContent)
			{
				return;
			}

			try
			{
				this.aUpdatingContent = true;

				// The new list reaches the filter, the flags and the sort comparers before
				// sortAndFilterParticlesAndSendToComponents runs, so that run already works with
				// the new particles.
				if (aEventArgs.ListChanged)
				{
					this.VM.ParticleListCombinedVM.ParticleListVM.TotalParticlesCount = this.projectData.ParticleList.Count;

					this.particleFilterCombined.SetParticleList(this.projectData.ParticleList);

					this.FlagChanger.SetParticleList(this.projectData.ParticleList);

					this.updateSortComparers();
				}

				// A re-sort already raises OnFilteredOrFlaggedParticlesChanged through
				// sendParticleListToComponents, so a flag or selection change in the same event
				// does not raise it again. Example: an event with PropertiesChanged and
				// FlagChanged raises it once.
				bool updateFilteredOrFlaggedParticles = false;

				if (aEventArgs.PropertiesChanged || aEventArgs.ListChanged)
				{
					this.sortAndFilterParticlesAndSendToComponents();

					updateFilteredOrFlaggedParticles = true;
				}

				if (aEventArgs.FlagChanged || aEventArgs.SelectionChanged)
				{
					if (!updateFilteredOrFlaggedParticles)
					{
						this.filteredOrFlaggedParticlesChanged();
					}
				}

				if (aEventArgs.FlagChanged || aEventArgs.SelectionChanged || aEventArgs.ListChanged)
				{
					this.updateFlagAndSelectionCount();
				}

				if (aEventArgs.PropertiesChanged || aEventArgs.SelectionChanged || aEventArgs.ListChanged)
				{
					this.updateSingleSelectedParticleVM();
				}

				if (aEventArgs.FlagChanged)
				{
					this.VM.ParticleListCombinedVM.ParticleListVM.UpdateParticleFlags();
				}

				if (aEventArgs.SelectionChanged)
				{
					this.VM.ParticleListCombinedVM.ParticleListVM.UpdateParticleSelections();
				}
			}
			finally
			{
				this.aUpdatingContent = false;
			}
		}

		private void updateFlagAndSelectionCount()
		{
			this.VM.ParticleListCombinedVM.ParticleListVM.SelectedParticlesCount = this.SelectionChanger.SelectedParticles.Count;
			this.VM.ParticleListCombinedVM.ParticleListVM.FlaggedParticlesCount = this.FlagChanger.FlaggedParticles.Count;
		}

		private void updateSingleSelectedParticleVM()
		{
			this.VM.SelectedParticleVM.UpdateVM(this.SelectionChanger.SelectedParticles);
		}

		private void filteredOrFlaggedParticlesChanged()
		{
			this.OnFilteredOrFlaggedParticlesChanged?.Invoke();
		}
	}
}
