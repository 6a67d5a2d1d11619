/*
 * Holds the window-level state the manager binds to: the user list, the selected name, the search
 * text, a popup flag, a folder name, and commands assigned from outside. Changes to the selection
 * and the search text are also raised as plain events, besides property notification.
 * UserRightsManager reacts to these events.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace ElvoTra.Base.UserManagement
{
	/// <summary>
	/// this vm encapsulates the complete window belonging to the UserRightsManagerExeModel
	/// </summary>
	public class UserRightsManagerVM : VMBase
	{
		public UserRightsManagerVM()
		{
		}

		public SelectedUserVM SelectedUser { get; } = new SelectedUserVM();

		public ActionCommand AddUserCommand { get; set; }
		public ActionCommand DeleteSelectedUserCommand { get; set; }
		public ActionCommand SaveCommand { get; set; }
		public ActionCommand ReloadCommand { get; set; }
		public ActionCommand DeactivateUserRightsCommand { get; set; }

		/// <summary>
		/// always contains "Default" and maybe additional groups and user names
		/// </summary>
		public IEnumerable<string> UserNames
		{
			get { return userNames; }
			set
			{
				// This compares references, so a new list with equal names still notifies.
				if (userNames != value)
				{
					userNames = value;
					PropChanged();
				}
			}
		}

		/// <summary>
		/// automatically null if no user names yet
		/// </summary>
		public string SelectedUserName
		{
			get { return selectedUserName; }
			set
			{
				// Strings compare by value, so assigning the same name raises nothing. That is why
				// updateUserNamesVM clears the selection before selecting again.
				if (selectedUserName != value)
				{
					selectedUserName = value;
					PropChanged();
					// Raised after PropChanged, so handlers already see the new value stored.
					OnSelectedUserNameChanged?.Invoke();
				}
			}
		}

		public event Action OnSelectedUserNameChanged;

		public bool AdvancedSettingsPopupOpen
		{
			get { return advancedSettingsPopupOpen; }
			set
			{
				if (advancedSettingsPopupOpen != value)
				{
					advancedSettingsPopupOpen = value;
					PropChanged();
				}
			}
		}

		public string UserRightsFolderName
		{
			get { return userRightsFolderName; }
			set
			{
				if (userRightsFolderName != value)
				{
					userRightsFolderName = value;
					PropChanged();
				}
			}
		}

		public string SearchText
		{
			get { return searchText; }
			set
			{
				if (searchText != value)
				{
					searchText = value;
					PropChanged();
					OnSearchTextChanged?.Invoke();
				}
			}
		}

		public event Action OnSearchTextChanged;

		private IEnumerable<string> userNames = new string[] { };
		private string selectedUserName;
		private bool advancedSettingsPopupOpen;
		private string userRightsFolderName;
		private string searchText;
	}


	/// <summary>
	/// Fills in fixed sample names, categories and modes without any config or manager. Indexing
	/// the third category needs at least three entries in
	/// UserRightCategoryNameAndRights.AllCategories.
	/// </summary>
	public class DummyUserRightsManagerVM : UserRightsManagerVM
	{
		public DummyUserRightsManagerVM() : base()
		{
			UserNames = new[]
			{
				"Default",
				"DOMAIN\\jdoe",
				"DOMAIN\\msmith"
			};
			SelectedUserName = UserNames.First();
			SelectedUser.UserRightCategories = UserRightCategoryNameAndRights.AllCategories.Select(x => new UserRightsCategoryVM(x.Category.GetDescriptionOrToString(), x.Rights.Select(y => new UserRightVM(y))));
			SelectedUser.UserRightCategories.First().UserRights.First().RightMode = RightMode.Allow;
			SelectedUser.UserRightCategories.ToList()[2].UserRights.First().RightMode = RightMode.Inherited;
			SelectedUser.Name = "domain\\jdoe";
			SelectedUser.InheritFromUserNames = new[]
			{
				 "TrueMatchUsers",
				 "Admins",
				 "Noch eine Gruppe"
			};
		}
	}
}
