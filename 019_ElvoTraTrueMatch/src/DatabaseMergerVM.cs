/*
 * Holds the state of the merge dialog: the offered databases, the two chosen sides, the visible
 * and selected sample rows, four visibility flags, the filter text and the move option. Every
 * setter raises a property change only when the value actually differs. The database setters also
 * call OnSelectedDatabaseChanged, and the visibility and filter setters call OnVisibilityChanged,
 * so whoever attaches those delegates decides how the list is rebuilt. A subclass fills in fixed
 * sample data, and a row class describes one sample, the sides it exists on and its chosen action.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
	internal class DatabaseMergerVM : VMBase
	{
		/// <summary>
		/// A plain delegate field rather than an event, so subscribers can combine handlers with +=
		/// or replace them entirely by assignment.
		/// </summary>
		public Action OnVisibilityChanged;

		public Action OnSelectedDatabaseChanged;

		public List<DatabaseInstanceVM> Databases { get; set; } = new List<DatabaseInstanceVM>();

		private DatabaseInstanceVM leftDatabase;

		private DatabaseInstanceVM rightDatabase;

		private List<DatabaseSampleMergeItemVM> samples;

		private List<DatabaseSampleMergeItemVM> selectedSamples;

		/// <summary>
		/// Starts true, so only samples missing from the right side are listed until other groups
		/// are switched on.
		/// </summary>
		private bool showLeftToRight = true;

		private bool showRightToLeft;

		private bool showBothAndEqual;

		private bool showBothAndNotEqual;

		private bool moveInsteadOfCopy;

		public string FilterText
		{
			get { return filterText; }
			set
			{
				// Re-filtering runs only on a real change, so re-assigning the same text does
				// nothing.
				if (filterText != value)
				{
					filterText = value;
					PropChanged("FilterText");

					OnVisibilityChanged?.Invoke();
				}
			}
		}

		private string filterText = "";

		public ActionCommand DeselectAllCommand { get; set; }

		public ActionCommand<DatabaseSampleMergeItemVM> FlagCommand { get; set; }

		public ActionCommand MergeCommand { get; set; }

		public DatabaseInstanceVM LeftDatabase
		{
			get { return leftDatabase; }
			set
			{
				if (leftDatabase != value)
				{
					leftDatabase = value;
					PropChanged("LeftDatabase");

					// Fires for any change, including a change to null. The reload handler then
					// finds a side missing and keeps the old list.
					OnSelectedDatabaseChanged?.Invoke();
				}
			}
		}

		public DatabaseInstanceVM RightDatabase
		{
			get { return rightDatabase; }
			set
			{
				if (rightDatabase != value)
				{
					rightDatabase = value;
					PropChanged("RightDatabase");

					OnSelectedDatabaseChanged?.Invoke();
				}
			}
		}

		public List<DatabaseSampleMergeItemVM> Samples
		{
			get { return samples; }
			set
			{
				// Compared by reference, so each new filtered list always raises the notification,
				// even when its contents are equal.
				if (samples != value)
				{
					samples = value;
					PropChanged("Samples");
				}
			}
		}

		/// <summary>
		/// Used by the flag logic to spread one row's new action across a multi-selection. While it
		/// is null, flag changes only the clicked row.
		/// </summary>
		public List<DatabaseSampleMergeItemVM> SelectedSamples
		{
			get { return selectedSamples; }
			set
			{
				if (selectedSamples != value)
				{
					selectedSamples = value;
					PropChanged("SelectedSamples");
				}
			}
		}

		public bool ShowLeftToRight
		{
			get { return showLeftToRight; }
			set
			{
				if (showLeftToRight != value)
				{
					showLeftToRight = value;
					PropChanged("ShowLeftToRight");

					OnVisibilityChanged?.Invoke();
				}
			}
		}

		public bool ShowRightToLeft
		{
			get { return showRightToLeft; }
			set
			{
				if (showRightToLeft != value)
				{
					showRightToLeft = value;
					PropChanged("ShowRightToLeft");

					OnVisibilityChanged?.Invoke();
				}
			}
		}

		public bool ShowBothAndEqual
		{
			get { return showBothAndEqual; }
			set
			{
				if (showBothAndEqual != value)
				{
					showBothAndEqual = value;
					PropChanged("ShowBothAndEqual");

					OnVisibilityChanged?.Invoke();
				}
			}
		}

		public bool ShowBothAndNotEqual
		{
			get { return showBothAndNotEqual; }
			set
			{
				if (showBothAndNotEqual != value)
				{
					showBothAndNotEqual = value;
					PropChanged("ShowBothAndNotEqual");

					OnVisibilityChanged?.Invoke();
				}
			}
		}

		/// <summary>
		/// No hook is fired here. The flag is read only when a merge runs and when the confirmation
		/// text is built.
		/// </summary>
		public bool MoveInsteadOfCopy
		{
			get { return moveInsteadOfCopy; }
			set
			{
				if (moveInsteadOfCopy != value)
				{
					moveInsteadOfCopy = value;
					PropChanged("MoveInsteadOfCopy");
				}
			}
		}
	}

	/// <summary>
	/// A fixed example state with three databases and four rows, one per existence state, with two
	/// actions preset. Because no hooks are attached yet, setting RightDatabase here does not
	/// trigger any loading.
	/// </summary>
	internal class DummyDatabaseMergerVM : DatabaseMergerVM
	{
		public DummyDatabaseMergerVM()
		{
			var test1 = new DatabaseInstance("Test1.h5", new List<SampleCategoryWithCount>(), Guid.NewGuid());

			var test2 = new DatabaseInstance("Test2.h5", new List<SampleCategoryWithCount>(), Guid.NewGuid());

			var test3 = new DatabaseInstance("Test3.h5", new List<SampleCategoryWithCount>(), Guid.NewGuid());

			var testVM1 = new DatabaseInstanceVM(test1, "Test 1");

			var testVM2 = new DatabaseInstanceVM(test2, "Test 2");

			var testVM3 = new DatabaseInstanceVM(test3, "Test 3");

			Databases = new List<DatabaseInstanceVM>
			{
				testVM1,
				testVM2,
				testVM3
			};

			RightDatabase = testVM2;

			var vm1 = new DatabaseSampleMergeItemVM(Guid.NewGuid(), "Sample with loooooooooooong name asdashd asodi 1", ExistanceState.OnlyInLeft);

			var vm2 = new DatabaseSampleMergeItemVM(Guid.NewGuid(), "Sample 2", ExistanceState.OnlyInRight);

			var vm3 = new DatabaseSampleMergeItemVM(Guid.NewGuid(), "Sample 3", ExistanceState.BothAndEqual);

			var vm4 = new DatabaseSampleMergeItemVM(Guid.NewGuid(), "Sample 4", ExistanceState.BothAndNotEqual);

			vm1.ItemAction = MergeItemAction.CopyToRight;

			vm2.ItemAction = MergeItemAction.CopyToLeft;

			MoveInsteadOfCopy = true;

			Samples = new List<DatabaseSampleMergeItemVM> { vm1, vm2, vm3, vm4 };
		}
	}

	internal class DatabaseSampleMergeItemVM : VMBase
	{
		public readonly Guid SampleID;

		public ExistanceState ExistanceState { get; }

		public string SampleName { get; }

		/// <summary>
		/// True when the sample exists in the left database, that is, in both states or in the
		/// only-left state.
		/// </summary>
		public bool ShowLeftLabel
		{
			get { return ExistanceState == ExistanceState.BothAndEqual || ExistanceState == ExistanceState.BothAndNotEqual || ExistanceState == ExistanceState.OnlyInLeft; }
		}

		/// <summary>
		/// True when the sample exists in the right database, that is, in both states or in the
		/// only-right state.
		/// </summary>
		public bool ShowRightLabel
		{
			get { return ExistanceState == ExistanceState.BothAndEqual || ExistanceState == ExistanceState.BothAndNotEqual || ExistanceState == ExistanceState.OnlyInRight; }
		}

        public MergeItemAction ItemAction
        {
            get { return itemAction; }
            set
            {
                if (itemAction != value)
                {
                    itemAction = value;

                    PropChanged("ItemAction");
                }
            }
        }

		/// <summary>
		/// New rows start with no action until a default is applied or the user flags them.
		/// </summary>
		private MergeItemAction itemAction = MergeItemAction.Nothing;

        public DatabaseSampleMergeItemVM(Guid aSampleID, string aSampleName, ExistanceState aMergeState)
		{
			SampleID = aSampleID;

			SampleName = aSampleName;

			ExistanceState = aMergeState;
		}

	}
}
