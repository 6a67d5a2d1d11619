/*
 * Builds a dialog that compares the samples of two custom databases and copies or moves the chosen
 * samples between them. The constructor wires the view-model's two change hooks to this class: a
 * change of either database reloads and compares both sample sets into allItems, and a change of
 * any visibility flag or filter text only re-filters allItems into VM.Samples. Each row gets a
 * default action, which the user then cycles through flag. Merge turns the visible rows into copy
 * jobs, asks for confirmation, runs them and then reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
	internal class DatabaseMerger
	{
		public DatabaseMergerVM VM { get; } = new DatabaseMergerVM();

		/// <summary>
		/// Every compared row for the current database pair, before filtering. It stays null until
		/// both databases are chosen, and it is replaced wholesale on each reload.
		/// </summary>
		private DatabaseSampleMergeItemVM[] allItems;

		public static void Show(DatabaseManager aDatabaseManager, DatabaseInstanceVM aSelectedDatabase)
		{
			var logic = new DatabaseMerger(aDatabaseManager, aSelectedDatabase);

			var v = new DatabaseMergerView
			{
				DataContext = logic.VM
			};

			DialogHelper.ShowDialog(v, "Merge Databases", 600, 600);
		}

		public DatabaseMerger(DatabaseManager aDatabaseManager, DatabaseInstanceVM aSelectedDatabase)
		{
			// Only custom databases that loaded without error and have an open database can be
			// offered for merging.
			VM.Databases = aDatabaseManager.ConfigurationVM.DatabaseVMs.Where(x => x.LoadErrorString == null && x.Database.Database != null && x.IsCustomDatabase).ToList();

			// The database selected outside the dialog starts on the right side. This assignment
			// runs before the hooks below are attached, so it does not trigger a comparison.
			VM.RightDatabase = VM.Databases.SingleOrNull(x => x.Database.Database.DatabaseInfo.DatabaseID == aSelectedDatabase.Database.Database?.DatabaseInfo.DatabaseID);

			VM.OnSelectedDatabaseChanged += () => 
			{
				loadAndUpdateSamples();
			};

			VM.OnVisibilityChanged += () =>
			{
				filterSampleVMs();
			};

			// The clicked row is passed in as the command parameter.
			VM.FlagCommand = new ActionCommand<DatabaseSampleMergeItemVM>((aSelected) =>
			{
				flag(aSelected);
			});

			VM.DeselectAllCommand = new ActionCommand(() =>
			{
				VM.Samples.ForEach(x => x.ItemAction = MergeItemAction.Nothing);
			}, () =>
			{
				return VM.Samples != null && VM.Samples.Any();
			});

			VM.MergeCommand = new ActionCommand(() => 
			{
				merge(VM.LeftDatabase, VM.RightDatabase);
			}, () =>
			{
				// Merge is only enabled once both sides are chosen. CanExecute is re-queried after
				// each reload.
				return VM.LeftDatabase != null && VM.RightDatabase != null;
			});
		}

		private void loadAndUpdateSamples()
		{
			ProgressHelper.ShowRunTask("Comparing Databases", () =>
			{
				// The lambda stores the result in allItems as well as returning it. A null result,
				// when a side is unselected, makes filterSampleVMs leave VM.Samples as it was.
				return allItems = loadAllSamples();
			});

			filterSampleVMs();

			// Asks WPF to re-evaluate CanExecute, so the Deselect All and Merge buttons reflect
			// the new sample list.
			System.Windows.Input.CommandManager.InvalidateRequerySuggested();
		}

		private DatabaseSampleMergeItemVM[] loadAllSamples()
		{
			if(VM.LeftDatabase == null || VM.RightDatabase == null)
			{
				return null;
			}

			var leftDB = VM.LeftDatabase.Database.Database;

			var rightDB = VM.RightDatabase.Database.Database;

			var leftSamples = leftDB.GetAllSamples();

			var rightSamples = rightDB.GetAllSamples();

			var leftDict = leftSamples.ToDictionary(x => x.SampleInfo.SampleID, x => x.SampleInfo.SampleName);

			var rightDict = rightSamples.ToDictionary(x => x.SampleInfo.SampleID, x => x.SampleInfo.SampleName);

			// A plain concatenation, so any sample ID present in both databases appears twice
			// here. The duplicate is removed after sorting.
			var unionDict = leftDict.Concat(rightDict).ToList();

			var vmList = new List<DatabaseSampleMergeItemVM>();

			foreach (var item in unionDict)
			{
				bool isInLeft = leftDict.ContainsKey(item.Key);

				bool isInRight = rightDict.ContainsKey(item.Key);

				ExistanceState state;

				if (isInLeft == true && isInRight == false)
				{
					state = ExistanceState.OnlyInLeft;
				}
				else if (isInLeft == false && isInRight == true)
				{
					state = ExistanceState.OnlyInRight;
				}
				else if (SampleComparer.AreSamplesEqual(item.Key, leftDB, rightDB))
				{
					state = ExistanceState.BothAndEqual;
				}
				else
				{
					state = ExistanceState.BothAndNotEqual;
				}
				
				var vm = new DatabaseSampleMergeItemVM(item.Key, item.Value, state);

				setDefaultItemActions(vm);

				vmList.Add(vm);
			}

			// OrderBy is stable, so DistinctBy keeps the first row per ID in name order. When the
			// two databases name a shared sample differently, the name that sorts first wins.
			vmList = vmList.OrderBy(x => x.SampleName).DistinctBy(x => x.SampleID).ToList();

			return vmList.ToArray();
		}

		/// <summary>
		/// Sets the Item action of the VM to copy the sample to the side where it does not exist
		/// </summary>
		private static void setDefaultItemActions(DatabaseSampleMergeItemVM aVM)
		{
			if (aVM.ExistanceState == ExistanceState.OnlyInLeft)
			{
				aVM.ItemAction = MergeItemAction.CopyToRight;
			}
			else if (aVM.ExistanceState == ExistanceState.OnlyInRight)
			{
				aVM.ItemAction = MergeItemAction.CopyToLeft;
			}
			else
			{
				aVM.ItemAction = MergeItemAction.Nothing;
			}
		}

		private void filterSampleVMs()
		{
			if(allItems == null)
			{
				return;
			}

			var toShow = new List<DatabaseSampleMergeItemVM>();

			// The flags are applied in a fixed order, so the list shows only-left rows, then
			// only-right, then unequal, then equal. Within each group, the name order from
			// loadAllSamples is kept.
			if (VM.ShowLeftToRight)
			{
				var samplesInOnlyLeft = allItems.Where(x => x.ExistanceState == ExistanceState.OnlyInLeft).ToList();

				toShow = toShow.Concat(samplesInOnlyLeft).ToList();
			}

			if (VM.ShowRightToLeft)
			{
				var samplesInOnlyRight = allItems.Where(x => x.ExistanceState == ExistanceState.OnlyInRight).ToList();

				toShow = toShow.Concat(samplesInOnlyRight).ToList();
			}

			if (VM.ShowBothAndNotEqual)
			{
				var 	samplesInBothAndNotEqual = allItems.Where(x => x.ExistanceState == ExistanceState.BothAndNotEqual).ToList();

				toShow = toShow.Concat(samplesInBothAndNotEqual).ToList();
			}

			if (VM.ShowBothAndEqual)
			{
				var samplesInBothAndEqual = allItems.Where(x => x.ExistanceState == ExistanceState.BothAndEqual).ToList();

				toShow = toShow.Concat(samplesInBothAndEqual).ToList();
			}

			if(!string.IsNullOrWhiteSpace(VM.FilterText))
			{
				// The text filter narrows only the groups already chosen above, and it ignores
				// case.
				toShow = toShow.Where(x => x.SampleName.ContainsIgnoreCase(VM.FilterText)).ToList();
			}

			VM.Samples = toShow;
		}

		/// <summary>
		/// Cycles one row's action. An unequal shared sample goes Nothing, CopyToRight, CopyToLeft,
		/// Nothing. A one-sided sample toggles between Nothing and its default direction. An equal
		/// sample always ends at Nothing.
		/// </summary>
		private void flag(DatabaseSampleMergeItemVM aSelected)
		{
			if(aSelected.ItemAction == MergeItemAction.Nothing)
			{
				if(aSelected.ExistanceState == ExistanceState.BothAndNotEqual)
				{
					aSelected.ItemAction = MergeItemAction.CopyToRight;
				}
				else if (aSelected.ExistanceState == ExistanceState.BothAndEqual)
				{
					//do nothing
				}
				else
				{
					setDefaultItemActions(aSelected);
				}
			}
			else if(aSelected.ExistanceState == ExistanceState.BothAndNotEqual && aSelected.ItemAction == MergeItemAction.CopyToRight)
			{
				aSelected.ItemAction = MergeItemAction.CopyToLeft;
			}
			else
			{
				aSelected.ItemAction = MergeItemAction.Nothing;
			}

			// When the clicked row is part of a multi-selection, the result is spread to every
			// selected row. For example, if the clicked unequal row becomes CopyToLeft, other
			// unequal rows become CopyToLeft as well. Only-left rows still get CopyToRight, and
			// equal rows get Nothing.
			if(VM.SelectedSamples != null && VM.SelectedSamples.Contains(aSelected))
			{
				VM.SelectedSamples.ForEach(x =>
				{
					if (aSelected.ItemAction == MergeItemAction.Nothing)
					{
						x.ItemAction = MergeItemAction.Nothing;
					}
					else if(x.ExistanceState == ExistanceState.BothAndNotEqual)
					{
						x.ItemAction = aSelected.ItemAction;
					}
					else if (x.ExistanceState == ExistanceState.BothAndEqual)
					{
						x.ItemAction = MergeItemAction.Nothing;
					}
					else
					{
						setDefaultItemActions(x);
					}
				}
				);
			}
		}

		private void merge(DatabaseInstanceVM aLeft, DatabaseInstanceVM aRight)
		{
			// Jobs come from VM.Samples, so rows hidden by the filters are not merged, whatever
			// their action.
			var fromTos = createFromTos(aLeft, aRight);

			if (!checkAnyAndAskUserIfOK(fromTos, aLeft, aRight))
			{
				return;
			}

			foreach (var fromTo in fromTos)
			{
				SampleCopyer.CopyOrMoveSample(VM.MoveInsteadOfCopy, fromTo);
			}

			//possibly overwritten!
			aLeft.Database.Cache.Reset();
			// Both caches are reset, whichever direction the copies ran, before the comparison is
			// rebuilt from the databases.
			aRight.Database.Cache.Reset();

			loadAndUpdateSamples();
		}

		private SampleCopyer.FromTo[] createFromTos(DatabaseInstanceVM aLeft, DatabaseInstanceVM aRight)
		{
			// A job is marked as an overwrite exactly when the sample existed on both sides with
			// different content.
			var fromTosAtoB = VM.Samples.Where(x => x.ItemAction == MergeItemAction.CopyToRight).Select(x => new SampleCopyer.FromTo(aLeft.Database.Database, aRight.Database.Database, x.SampleID, x.SampleName, x.ExistanceState == ExistanceState.BothAndNotEqual)).ToList();

			var fromTosBtoA = VM.Samples.Where(x => x.ItemAction == MergeItemAction.CopyToLeft).Select(x => new SampleCopyer.FromTo(aRight.Database.Database, aLeft.Database.Database, x.SampleID, x.SampleName, x.ExistanceState == ExistanceState.BothAndNotEqual)).ToList();

			var fromTos = fromTosAtoB.Concat(fromTosBtoA).ToList();

			return fromTos.ToArray();
		}

		private bool checkAnyAndAskUserIfOK(IEnumerable<SampleCopyer.FromTo> aFromTos, DatabaseInstanceVM aLeft, DatabaseInstanceVM aRight)
		{
			if (!aFromTos.Any())
			{
				DialogHelper.ShowInformation("Nothing selected.\nPlease select two databases and define\nwhich samples should be copied.");

				return false;
			}

			// Jobs are split by direction by comparing the source database reference with each
			// side.
			var LeftToRightStuff = aFromTos.Where(x => x.From == aLeft.Database.Database).ToList();

			var RightToLeftStuff = aFromTos.Where(x => x.From == aRight.Database.Database).ToList();

			var overWritesFromLeftToRight = LeftToRightStuff.Where(x => x.IsOverwrite).ToList();

			var overwritesFromRightToLeft = RightToLeftStuff.Where(x => x.IsOverwrite).ToList();

			string operationString = "Copy";

			if (VM.MoveInsteadOfCopy)
			{
				operationString = "MOVE";
			}

			string s = "";

			if (LeftToRightStuff.Count != 0)
			{
				// For example, this builds: Copy 3 Samples from "A" to "B" (1 overwrites) ?
				s += operationString + " " + LeftToRightStuff.Count + " Samples from \"" + aLeft.DatabaseName + "\" to \"" + aRight.DatabaseName + "\"";

				if(overWritesFromLeftToRight.Any())
				{
					s += " (" + overWritesFromLeftToRight.Count + " overwrites)";
				}
			}

			if (RightToLeftStuff.Count != 0)
			{
				if (s != "")
				{
					s += "\n\nand\n\n";
				}

				s += operationString + " " + RightToLeftStuff.Count + " Samples from \"" + aRight.DatabaseName + "\" to \"" + aLeft.DatabaseName + "\"";

				if (overwritesFromRightToLeft.Any())
				{
					s += " (" + overwritesFromRightToLeft.Count + " overwrites)";
				}
			}

			s += " ?";

			var result = DialogHelper.ShowOKCancel(s);

			return result.IsYesOrOK();
		}
	}
}
