/*
 * Holds what the rights manager shows for the currently selected user: the name, the names it
 * inherits from, the rights categories to list, and the commands the manager assigns after
 * construction. Each setter notifies only when the value really differs. Read-only properties
 * computed from another one are notified together with it.
 */
using System.Collections.Generic;
using System.Linq;


namespace ElvoTra.Base.UserManagement
{
	/// <summary>
	/// this contains the selected view model of the UserRightsManagerVM
	/// </summary>
	public class SelectedUserVM : VMBase
	{
		private string name;
		private IEnumerable<string> inheritFromUserNames = new List<string>();
		private IEnumerable<UserRightsCategoryVM> userRightCategories = new List<UserRightsCategoryVM>();

		public SelectedUserVM()
		{
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				if (name != value)
				{
					name = value;
					PropChanged();
					// IsDefaultUser is computed from Name, so its binding must re-read whenever
					// Name changes.
					Changed(nameof(IsDefaultUser));
				}
			}
		}

		public bool IsDefaultUser
		{
			get
			{
				return Name == "Default";
			}
		}

		public string InheritsFromString
		{
			get
			{
				// An empty inheritance list gives null, not an empty label.
				if (inheritFromUserNames.Any())
				{
					return "Inherits From: " + string.Join(", ", InheritFromUserNames);
				}
				return null;
			}
		}

		public IEnumerable<string> InheritFromUserNames
		{
			get
			{
				return inheritFromUserNames;
			}
			set
			{
				// This compares references, so a new list holding the same names still counts as a
				// change and notifies.
				if (inheritFromUserNames != value)
				{
					inheritFromUserNames = value;
					PropChanged();
					Changed(nameof(InheritsFromString));
				}
			}
		}

		public IEnumerable<UserRightsCategoryVM> UserRightCategories
		{
			get { return userRightCategories; }
			set
			{
				if (userRightCategories != value)
				{
					userRightCategories = value;
					PropChanged();
				}
			}
		}

		public ActionCommand EditUserCommand { get; set; }
		public ActionCommand AllowAllCommand { get; set; }
		public ActionCommand DenyAllCommand { get; set; }
		public ActionCommand<UserRightsCategoryVM> AllowAllInCategoryCommand { get; set; }
		public ActionCommand<UserRightsCategoryVM> DenyAllInCategoryCommand { get; set; }
		public ActionCommand<UserRightVM> ToggleRightCommand { get; set; }
	}
}
