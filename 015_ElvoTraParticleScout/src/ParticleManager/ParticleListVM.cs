/*
 * Wraps a list of particles in ParticleVM objects and manages the selection between the view and
 * the model. When the view assigns SelectedParticleVMs, OnSelectionChanged is raised. When the
 * model pushes a selection through SetSelection, the field is set directly and no event is raised.
 * A flag drops model pushes that arrive while OnSelectionChanged handlers are running, which stops
 * the two paths from echoing. After each list or property refresh, a detail column is derived from
 * the current sort comparer's values. The counts and FilterActive are plain notifying values set
 * by callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
	public class ParticleListVM : VMBase
	{
		#region Private Fields

		/// <summary>
		/// Backs ScrollTop, which stays false except during the short pulse in ScrollToTop.
		/// </summary>
		private bool scrollTop = false;
		/// <summary>
		/// True only while SetParticleList replaces the list, so selection changes caused by
		/// rebinding do not reach OnSelectionChanged.
		/// </summary>
		private bool updatingList = false;
		/// <summary>
		/// True while OnSelectionChanged handlers run. SetSelection ignores calls made during that
		/// time.
		/// </summary>
		private bool changingSelection = false;
		private List<ParticleVM> particleVMs = new List<ParticleVM>();
		private List<ParticleVM> selectedParticleVMs;
		private string detailColumnName = null;
		private int flaggedParticlesCount;
		private int selectedParticlesCount;
		private int visibleParticlesCount;
		private int totalParticlesCount;
		private bool filterActive;

		#endregion Private Fields

		#region Public Methods

		/// <summary>
		/// updates all particleVMs with new Properties, e.g. if hqi search has been started
		/// </summary>
		public void UpdateParticleProperties(SortSettings aSortSettings)
		{
			// Properties are refreshed first, because the detail column reads the new values.
			ParticleVMs?.ForEach(p => p.UpdateProperties());
			updateParticleDetailColumn(aSortSettings);
		}

		/// <summary>
		/// gets called, if selections changed in model
		/// </summary>
		public event Action OnSelectionChangedFromModel;

		public void ScrollToTop()
		{
			// Setting true then false raises two notifications that a binding can act on. Because
			// the value ends at false, the next call pulses again.
			ScrollTop = true;
			ScrollTop = false;
		}

		public void UpdateParticleSelections()
		{
			ParticleVMs?.ForEach(p => p.UpdateSelection());
			// Raised after every VM has updated its selection state, so handlers see the refreshed
			// selection.
			OnSelectionChangedFromModel?.Invoke();
		}

		public void UpdateParticleFlags()
		{
			ParticleVMs?.ForEach(p => p.UpdateFlag());
		}

		public void SetParticleList(List<Particle> aParticleList, SortSettings aSortSettings)
		{
			try
			{
				updatingList = true;
				// A new ParticleVM is created for each particle, and the previous VMs are dropped.
				// A null list makes Select throw.
				ParticleVMs = aParticleList.Select(x => new ParticleVM(x)).ToList();
				updateParticleDetailColumn(aSortSettings);
			}
			finally
			{
				// Resets the flag even if wrapping or the detail column throws, so later view
				// selections still raise OnSelectionChanged.
				updatingList = false;
			}
		}
		#endregion Public Methods

		#region Public Properties

		public bool ScrollTop
		{
			get { return scrollTop; }
			set
			{
				if (scrollTop != value)
				{
					scrollTop = value;
					PropChanged(nameof(ScrollTop));
				}
			}
		}

		/// <summary>
		/// Notifies the control, that the selection was changed
		/// </summary>
		public event Action OnSelectionChanged;

		public List<ParticleVM> ParticleVMs
		{
			get { return particleVMs; }
			set
			{
				// Compares references, so assigning the same list instance with changed contents
				// raises no notification.
				if (particleVMs != value)
				{
					particleVMs = value;
					PropChanged(nameof(ParticleVMs));
				}
			}
		}

		public List<ParticleVM> SelectedParticleVMs
		{
			get { return selectedParticleVMs; }
			set
			{
				if (selectedParticleVMs != value)
				{
					selectedParticleVMs = value;
					PropChanged(nameof(SelectedParticleVMs));
					// Skipped during SetParticleList, so a list replacement is not reported as a
					// user selection change.
					if (!updatingList)
					{
						try
						{
							changingSelection = true;
							OnSelectionChanged?.Invoke();
						}
						finally
						{
							changingSelection = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// sets the selection based on the particles.
		/// </summary>
		internal void SetSelection(List<Particle> aSelectedParticles)
		{
			// A handler of OnSelectionChanged may lead the model to call back in here. Skipping
			// that call keeps the view's selection from being rewritten in the middle of a change.
			if (changingSelection)
				return; //don't update anything, if the selection was changed due to OnSelectionChanged

			// A hash set keeps each lookup constant-time and merges duplicates. The result follows
			// the order of ParticleVMs, and particles not in the list are ignored. A null argument
			// throws.
			var aSelectedParticlesHashed = new HashSet<Particle>(aSelectedParticles);
			var selectedVMs = ParticleVMs.Where(x => aSelectedParticlesHashed.Contains(x.Particle)).ToList();
			selectedParticleVMs = selectedVMs; // Set the field directly so that OnSelectionChanged is not raised.

			// Raises a change notification for SelectedParticleVMs without going through the
			// setter.
			Changed(nameof(SelectedParticleVMs));
		}

		public string DetailColumnName
		{
			get { return detailColumnName; }
			set
			{
				if (detailColumnName != value)
				{
					detailColumnName = value;
					PropChanged(nameof(DetailColumnName));
				}
			}
		}

		/// <summary>
		/// Fills each ParticleVM's detail text from the sort comparer's value, using the first
		/// matching branch. A double is shown with two decimals, for example 3.14159 becomes
		/// "3.14". A string is used unless sorting is by name. A Material shows its name and, when
		/// a search result exists, its HQI with two decimals. A bool shows the comparer's name when
		/// true and is empty when false. The first particle that matches any branch sets the column
		/// name to the comparer's name.
		/// </summary>
		private void updateParticleDetailColumn(SortSettings aSettings)
		{
			if (ParticleVMs == null)
				return;
			if (ParticleVMs.Count == 0)
				return;

			string aUsefulPropertyName = null;

			foreach (var aParticle in ParticleVMs)
			{
				var aValue = aSettings.Comparer.GetValue(aParticle.Particle);

				//don't add too long entries (e.g. images or vectors)
				if (aValue is double)
				{
					if (aUsefulPropertyName == null)
						aUsefulPropertyName = aSettings.Comparer.Name;
					aParticle.DetailInfo = ((double)aValue).ToStringInvariant("F2");
					aParticle.DetailInfo2 = null;
				}
				else if (aValue is string && aSettings.Comparer != SortComparerProvider.Name) //they could be a lot of long strings (e.g. IntegrationId, FilePath...) but not Name
				{
					if (aUsefulPropertyName == null)
						aUsefulPropertyName = aSettings.Comparer.Name;
					aParticle.DetailInfo = (string)aValue;
					aParticle.DetailInfo2 = null;
				}
				else if (aValue is Material)
				{
					var aMaterial = (Material)aValue;
					if (aUsefulPropertyName == null)
						aUsefulPropertyName = aSettings.Comparer.Name;
					aParticle.DetailInfo = aMaterial.Name;
					if(aMaterial.DatabaseSearchResult != null)
					    aParticle.DetailInfo2 = aMaterial.DatabaseSearchResult.HQI.ToStringInvariant("F2");
				}
				else if (aSettings.Comparer == SortComparerProvider.Material)
				{
					if (aUsefulPropertyName == null)
						aUsefulPropertyName = aSettings.Comparer.Name;
					aParticle.DetailInfo = (string)aValue;
					aParticle.DetailInfo2 = null;
				}
				else if (aValue is bool)
				{
					if (aUsefulPropertyName == null)
						aUsefulPropertyName = aSettings.Comparer.Name;
					var aNewText = "";
					if ((bool)aValue)
						aNewText = aSettings.Comparer.Name;
					aParticle.DetailInfo = aNewText;
				}
			}

			// No particle matched any branch. If any particle has a material, its name is shown
			// (null for particles without one) and the column is named Material. Otherwise every
			// detail is cleared and there is no column name.
			if (aUsefulPropertyName == null)
			{
				if (ParticleVMs.Any(p => p.Particle.FirstSpectrumAndMaterial?.Material != null))  // We don't have a selection with material info so we show at least the material in the info
				{
					ParticleVMs.ForEach(x =>
					{
						x.DetailInfo = x.Particle.FirstSpectrumAndMaterial?.Material?.Name;
						x.DetailInfo2 = null;
					});
					aUsefulPropertyName = nameof(Material);
				}
				else // We don't have a selection with material info and no material info in any of the particles
				{
					ParticleVMs.ForEach(x =>
					{
						x.DetailInfo = null;
						x.DetailInfo2 = null;
					});
					aUsefulPropertyName = null;
				}
			}

			DetailColumnName = aUsefulPropertyName;
		}
		#endregion Public Properties

		/// <summary>
		/// The following count and filter properties only store their value and notify on change.
		/// Callers keep them up to date.
		/// </summary>
		public int FlaggedParticlesCount
		{
			get
			{
				return flaggedParticlesCount;
			}
			set
			{
				if (flaggedParticlesCount != value)
				{
					flaggedParticlesCount = value;
					PropChanged(nameof(FlaggedParticlesCount));
				}
			}
		}

		public int SelectedParticlesCount
		{
			get
			{
				return selectedParticlesCount;
			}
			set
			{
				if (selectedParticlesCount != value)
				{
					selectedParticlesCount = value;
					PropChanged(nameof(SelectedParticlesCount));
				}
			}
		}

		public int VisibleParticlesCount
		{
			get
			{
				return visibleParticlesCount;
			}
			set
			{
				if (visibleParticlesCount != value)
				{
					visibleParticlesCount = value;
					PropChanged(nameof(VisibleParticlesCount));
				}
			}
		}

		public int TotalParticlesCount
		{
			get
			{
				return totalParticlesCount;
			}
			set
			{
				if (totalParticlesCount != value)
				{
					totalParticlesCount = value;
					PropChanged(nameof(TotalParticlesCount));
				}
			}
		}

		public bool FilterActive
		{
			get
			{
				return filterActive;
			}
			set
			{
				if (filterActive != value)
				{
					filterActive = value;
					PropChanged(nameof(FilterActive));
				}
			}
		}
	}
}
