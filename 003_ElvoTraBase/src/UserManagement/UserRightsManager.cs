/*
 * Connects an AllUserRightsConfig model to a UserRightsManagerVM. The constructor builds one
 * shared set of right view models, wires each command and VM event to a private handler, and
 * selects the first user. Each edit changes the config objects in place, then calls
 * selectedUserModelToVM to recompute the selected user's right modes and changed to set
 * HasUnsavedChanges. Saving, reloading and deactivating are only raised as events for the owner,
 * and UpdateConfig pushes a new config back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.UserManagement;
	
	namespace ElvoTra.Base.UserManagement
	{
		public class UserRightsManager
		{
			/// <summary>
			/// The model being edited; edits change objects reachable from it, and UpdateConfig
			/// replaces it as a whole.
			/// </summary>
			private AllUserRightsConfig config;
			/// <summary>
			/// Built once and never replaced. The same UserRightVM instances back both the full
			/// view and any search result, so a mode set by selectedUserModelToVM shows in either.
			/// </summary>
			private readonly IEnumerable<UserRightsCategoryVM> allUserRightCategories;

			public bool HasUnsavedChanges { get; private set; }
			/// <summary>
			/// called when the user wants to save the config (eg clicks the Save button); after this call HasUnsavedChanges will be false again
			/// </summary>
			public event Action OnSave;
			/// <summary>
			/// called when the user wants to deactivate user rights on this computer
			/// </summary>
			public event Action OnDeactivate;
			/// <summary>
			/// called when the user wants to reload the config
			/// </summary>
			public event Action OnReload;
			/// <summary>
			/// called whenever the HasUnsavedChanges value changes
			/// </summary>
			public event Action OnHasUnsavedChangesChanged;
			
			public UserRightsManager(AllUserRightsConfig aConfig)
			{
				config = aConfig;
				VM = new UserRightsManagerVM
				{
					
				};
				// Subscribed before the final updateUserNamesVMAndSelectFirst call, so that first
				// selection already fills the right modes. The handler runs only on a selection
				// change, and by then allUserRightCategories exists.
				VM.OnSelectedUserNameChanged += () => selectedUserModelToVM();
				allUserRightCategories = createUserRightCategoryVMs();
				// Must be set before selection, so the view shows the rights whose modes
				// selectedUserModelToVM sets.
				VM.SelectedUser.UserRightCategories = allUserRightCategories;
				VM.SelectedUser.EditUserCommand = new ActionCommand(() => editUser(), () => anyUserSelected());
				VM.SelectedUser.AllowAllCommand = new ActionCommand(() => allowAll(), () => anyUserSelected());
				VM.SelectedUser.DenyAllCommand = new ActionCommand(() => denyAll(), () => anyUserSelected());
				VM.SelectedUser.AllowAllInCategoryCommand =
					new ActionCommand<UserRightsCategoryVM>(aCat => changeAllInCategory(aCat, AllowOrDeny.Allow), _ => anyUserSelected());
				VM.SelectedUser.DenyAllInCategoryCommand =
					new ActionCommand<UserRightsCategoryVM>(aCat => changeAllInCategory(aCat, AllowOrDeny.Deny), _ => anyUserSelected());
				VM.SelectedUser.ToggleRightCommand = new ActionCommand<UserRightVM>(aRightVM => toggleUserRight(aRightVM), aRightVM => anyUserSelected());
				VM.DeactivateUserRightsCommand = new ActionCommand(() => deactivateUserRights());
				VM.AddUserCommand = new ActionCommand(() => addUser());
				VM.DeleteSelectedUserCommand = new ActionCommand(() => deleteSelectedUser(), () => nonDefaultUserSelected());
				VM.SaveCommand = new ActionCommand(() => save(), () => HasUnsavedChanges);
				VM.ReloadCommand = new ActionCommand(() => reload(), () => HasUnsavedChanges);
				VM.OnSearchTextChanged += () => updateSearch();
				updateUserNamesVMAndSelectFirst();
			}

			public UserRightsManagerVM VM { get; }

			/// <summary>
			/// Swaps in the new config, rebuilds the user list and selects its first name. It then
			/// clears the unsaved flag and raises OnHasUnsavedChangesChanged whether or not the
			/// flag was set.
			/// </summary>
			public void UpdateConfig(AllUserRightsConfig aConfig)
			{
				config = aConfig;
				updateUserNamesVMAndSelectFirst();
				HasUnsavedChanges = false;
				OnHasUnsavedChangesChanged?.Invoke();
			}

			/// <summary>
			/// asks to save unsaved changes if applicable and returns whether closing this process/dialog is now allowed
			/// </summary>
			/// <returns></returns>
			public bool IsCloseOkAskUser()
			{
				if (HasUnsavedChanges)
				{
					// Yes saves through SaveCommand and allows closing, and No allows closing
					// without saving. Any other result, such as Cancel, returns false, so closing
					// is refused.
					var result = DialogHelper.ShowYesNoCancel("You have unsaved changes.\n\nSave changes?", "ElvoTra Question",
						ElvoTraDialogIcon.Question, ElvoTraDialogResult.Yes);
					if (result == ElvoTraDialogResult.Yes)
					{
						VM.SaveCommand?.Execute(null);
						return true;
					}

					return result == ElvoTraDialogResult.No;
				}

				return true;
			}

			private void updateUserNamesVMAndSelectFirst()
			{
				updateUserNamesVM();
				// With an empty config, the selection stays null as updateUserNamesVM left it, and
				// every right shows Deny.
				if (VM.UserNames.Any())
				{
					VM.SelectedUserName = VM.UserNames.First();
				}
			}

			private void reload()
			{
				if (DialogHelper.ShowOKCancel("Really reload user rights?\nThis will overwrite all changes you have made.", "ElvoTra Question",
					ElvoTraDialogIcon.Question).IsNoOrCancel())
				{
					return;
				}

				// Only confirms and raises OnReload; loading a config is left to the handlers.
				OnReload?.Invoke();
			}

			private void save()
			{
				OnSave?.Invoke();
				// The flag is cleared after the handlers run, so OnSave handlers still see
				// HasUnsavedChanges as true.
				HasUnsavedChanges = false;
				OnHasUnsavedChangesChanged?.Invoke();
			}

			/// <summary>
			/// Shared last step of every edit: marks the config dirty and notifies, even when the
			/// flag was already true.
			/// </summary>
			private void changed()
			{
				HasUnsavedChanges = true;
				OnHasUnsavedChangesChanged?.Invoke();
			}

			/// <summary>
			/// Creates one category VM per entry of UserRightCategoryNameAndRights.AllCategories,
			/// in that order. Each is captioned with its category's description or ToString and
			/// holds one UserRightVM per right.
			/// </summary>
			private IEnumerable<UserRightsCategoryVM> createUserRightCategoryVMs()
			{
				var result = new List<UserRightsCategoryVM>();
				foreach (var category in UserRightCategoryNameAndRights.AllCategories)
				{
					var rightVMs = category.Rights.Select(y => new UserRightVM(y)).ToList();
					var categoryVM = new UserRightsCategoryVM(category.Category.GetDescriptionOrToString(), rightVMs.ToList());
					result.Add(categoryVM);
				}

				return result;
			}

			private enum AllowOrDeny
			{
				Allow,
				Deny
			}

			/// <summary>
			/// Union adds the category's rights without duplicating any already allowed, and Except
			/// removes them. For example, allowed [A, B] with category [B, C] gives [A, B, C] for
			/// Allow and [A] for Deny. Only the explicit allow list changes, so a right taken out
			/// here can still show as Inherited.
			/// </summary>
			private void changeAllInCategory(UserRightsCategoryVM aCatVM, AllowOrDeny aMode)
			{
				List<UserRight> catRights = aCatVM.UserRights.Select(x => x.UserRight).ToList();
				var selectedRights = getSelectedUserRightConfig();

				if (aMode == AllowOrDeny.Allow)
				{
					selectedRights.AllowedRightsMapped = selectedRights.AllowedRightsMapped.Union(catRights).ToList();
				}
				else
				{
					selectedRights.AllowedRightsMapped = selectedRights.AllowedRightsMapped.Except(catRights).ToList();
				}

				selectedUserModelToVM();
				changed();
			}

			private SingleUserRightsConfig getSelectedUserRightConfig()
			{
				// Single needs exactly one config whose name matches the selection by
				// case-sensitive Equals. It throws when nothing is selected, so the commands that
				// reach it are guarded by anyUserSelected.
				return config.AllWithDefault.Single(x => x.UserName.Equals(VM.SelectedUserName));
			}

			private void toggleUserRight(UserRightVM aRightVM)
			{
				var selectedRights = getSelectedUserRightConfig();

				// Removing a right also drops each allowed right that
				// DependingUserRight.RemoveWhereDependencyMissing filters out. Adding a right also
				// unions in DependingUserRight.GetDependingRights for it, so that step adds no
				// duplicates.
				if (selectedRights.AllowedRightsMapped.Contains(aRightVM.UserRight))
				{
					//deselect this one
					var list = selectedRights.AllowedRightsMapped.ToList();
					list.Remove(aRightVM.UserRight);
					selectedRights.AllowedRightsMapped = list;

					//remove all rights that have had a dependency
					selectedRights.AllowedRightsMapped = DependingUserRight.RemoveWhereDependencyMissing(selectedRights.AllowedRightsMapped).ToList();
				}
				else
				{
					//select this one
					var list = selectedRights.AllowedRightsMapped.ToList();
					list.Add(aRightVM.UserRight);
					selectedRights.AllowedRightsMapped = list;

					//add all dependencies
					var dependingRights = DependingUserRight.GetDependingRights(aRightVM.UserRight).ToList();
					if (dependingRights.Any())
					{
						selectedRights.AllowedRightsMapped = selectedRights.AllowedRightsMapped.Union(dependingRights).ToList();
					}
				}

				selectedUserModelToVM();
				changed();
			}

			private void allowAll()
			{
				if (DialogHelper.ShowOKCancel("Really turn all features on?", "ElvoTra Question", ElvoTraDialogIcon.Warning)
					.IsNoOrCancel())
				{
					return;
				}

				// Works on the categories shown right now. While a search is active, that is only
				// the Search Results category, so only the matching rights are allowed. Each
				// category runs its own refresh and its own changed call.
				VM.SelectedUser.UserRightCategories.ForEach(x => changeAllInCategory(x, AllowOrDeny.Allow));
			}

			private void denyAll()
			{
				if (DialogHelper.ShowOKCancel("Really turn all features off?", "ElvoTra Question", ElvoTraDialogIcon.Warning)
					.IsNoOrCancel())
				{
					return;
				}

				VM.SelectedUser.UserRightCategories.ForEach(x => changeAllInCategory(x, AllowOrDeny.Deny));
			}

			private bool anyUserSelected()
			{
				return VM.SelectedUserName != null;
			}

			private bool nonDefaultUserSelected()
			{
				// Keeps DeleteSelectedUserCommand disabled for the Default entry.
				return VM.SelectedUserName != null && VM.SelectedUserName != "Default";
			}

			private void updateUserNamesVM()
			{
				// Clearing the selection first makes the next assignment raise
				// OnSelectedUserNameChanged, even when the same name is selected again. Without
				// it, selecting the first name again after UpdateConfig would leave modes computed
				// from the old config. Clearing also resets every right to Deny.
				VM.SelectedUserName = null;
				VM.UserNames = config.AllWithDefault.Select(x => x.UserName).ToList();
			}

			/// <summary>
			/// Recomputes RightMode for every right in every category from the selected config. An
			/// explicit allow wins; otherwise a right found among those inherited through
			/// InheritFromUserNames shows Inherited; otherwise it shows Deny. With no selection,
			/// the name is null, the inheritance list is empty and every right is Deny.
			/// </summary>
			private void selectedUserModelToVM()
			{
				SingleUserRightsConfig selectedUserRightConfigOrNull = null;
				if (VM.SelectedUserName != null)
				{
					selectedUserRightConfigOrNull = getSelectedUserRightConfig();
				}

				VM.SelectedUser.Name = selectedUserRightConfigOrNull?.UserName;
				// A copy, so the in-place rename in changeUserNameIfNecessary does not reach the
				// list held by the view model.
				VM.SelectedUser.InheritFromUserNames = selectedUserRightConfigOrNull?.InheritFromUserNames.ToList() ?? new List<string>();
				IEnumerable<UserRight> inheritedRights = new List<UserRight>();

				if (selectedUserRightConfigOrNull != null)
				{
					inheritedRights = UserRightsInheritanceHelper.GetInheritedRights(selectedUserRightConfigOrNull.InheritFromUserNames,
						config.AllWithDefault);
				}

				foreach (var catVM in allUserRightCategories)
				{
					foreach (var userRightVM in catVM.UserRights)
					{
						var mode = RightMode.Deny;

						if (selectedUserRightConfigOrNull != null)
						{
							if (selectedUserRightConfigOrNull.AllowedRightsMapped.Contains(userRightVM.UserRight))
							{
								mode = RightMode.Allow;
							}
							else if (inheritedRights.Contains(userRightVM.UserRight))
							{
								mode = RightMode.Inherited;
							}
						}

						userRightVM.RightMode = mode;
					}
				}
			}

			private void editUser()
			{
				// For a named user, the dialog shows a name field and the inherit options. For the
				// default config it shows only the inherit options, and if there are none it just
				// shows an information message. Cancel leaves the config unchanged.
				var selectedConfig = getSelectedUserRightConfig();
				var possibleInheritUserOptions = getPossibleInheritUserOptions(config, selectedConfig);
				UserOptionStringVM userNameOptionOrNull = null;

				//we are editing a group (we have to choose the group name)
				if (selectedConfig != config.DefaultUserRights)
				{
					userNameOptionOrNull = new UserOptionStringVM("User Name", selectedConfig.UserName);
				}
				//we are editing the default user (and there are no other groups that we could inherit rights from)
				else if (!possibleInheritUserOptions.Any())
				{
					DialogHelper.ShowInformation("Create other users/groups to inherit rights for default user", "ElvoTra Information");
					return;
				}

				bool askAgain = askUserForOptions(userNameOptionOrNull, possibleInheritUserOptions);

				if (!askAgain)
				{
					return;
				}
				
				// The rename runs first because it rewrites other configs' inherit lists and
				// resets the selection to the new name. The selected config's own inherit list is
				// then replaced from the ticked options. The final refresh is needed because the
				// rename's refresh ran before that list was set.
				changeUserNameIfNecessary(selectedConfig, userNameOptionOrNull);
				
				selectedConfig.InheritFromUserNames = possibleInheritUserOptions
					.Where(x => x.IsSelected)
					.Select(x => x.Caption)
					.ToList();

				selectedUserModelToVM();
				changed();
			}

			private void changeUserNameIfNecessary(SingleUserRightsConfig aSelectedConfig, UserOptionStringVM aUserNameOptionOrNull)
			{
				// Runs only when a name field was shown and its value changed; askUserForOptions
				// has already checked such a value with isNewUserNameOk.
				if (aUserNameOptionOrNull != null && aUserNameOptionOrNull.StringValue != aSelectedConfig.UserName)
				{
					if (aUserNameOptionOrNull.StringValue == null)
					{
						throw new Exception("aUserNameOptionOrNull.StringValue == null");
					}

					var oldName = aSelectedConfig.UserName;
					aSelectedConfig.UserName = aUserNameOptionOrNull.StringValue;

					// Each inherit list that names the old name gets the new one, so inheritance
					// survives the rename. IndexOf finds only the first occurrence in each list.
					foreach (var r in config.AllWithDefault)
					{
						var index = r.InheritFromUserNames.IndexOf(oldName);
						if (index != -1)
						{
							r.InheritFromUserNames[index] = aUserNameOptionOrNull.StringValue;
						}
					}

					updateUserNamesVM();
					// updateUserNamesVM cleared the selection, so it is set again to the new name.
					// Single throws unless exactly one listed name equals it.
					VM.SelectedUserName = VM.UserNames.Single(x => x.Equals(aUserNameOptionOrNull.StringValue));
				}
			}

			/// <summary>
			/// Offers every config, the default included, as an inherit source to tick. When a
			/// selected config is given, sources that
			/// UserRightsInheritanceHelper.IsInheritUserAllowed rejects are left out, and sources
			/// already inherited start ticked. When none is given, as from addUser, every name is
			/// offered unticked.
			/// </summary>
			private static List<UserOptionBoolVM> getPossibleInheritUserOptions(AllUserRightsConfig aConfig,
				SingleUserRightsConfig aSelectedConfigOrNull = null)
			{
				var result = new List<UserOptionBoolVM>();

				foreach (var aRights in aConfig.AllWithDefault)
				{
					//check if it is allowed to inherit from this name
					var isInheritUserAllowed = true;
					if (aSelectedConfigOrNull != null)
					{
						isInheritUserAllowed = UserRightsInheritanceHelper.IsInheritUserAllowed(aSelectedConfigOrNull.UserName, aRights.UserName,
							aConfig.AllWithDefault);
					}

					if (isInheritUserAllowed)
					{
						var isChecked = false;
						if (aSelectedConfigOrNull != null)
						{
							isChecked = aSelectedConfigOrNull.InheritFromUserNames.Any(x => x.Equals(aRights.UserName));
						}

						var option = new UserOptionBoolVM(aRights.UserName, isChecked);
						result.Add(option);
					}
				}

				return result;
			}

			private void addUser()
			{
				var possibleInheritUserOptions = getPossibleInheritUserOptions(config);

				var userNameOption = new UserOptionStringVM("User Name", null);

				var askAgain = askUserForOptions(userNameOption, possibleInheritUserOptions);
				if (!askAgain)
				{
					return;
				}

				// Reached when the dialog is confirmed with the name still unset.
				// askUserForOptions only checks a name that differs from its initial value, which
				// here is null.
				if (userNameOption.StringValue == null)
				{
					throw new Exception("userNameOption.StringValue == null");
				}

				var newConfig = new SingleUserRightsConfig
				{
					UserName = userNameOption.StringValue,
					InheritFromUserNames = possibleInheritUserOptions
						.Where(x => x.IsSelected)
						.Select(x => x.Caption)
						.ToList()
				};
				// Added to UserRights, not as the default. Selecting Last picks the new user only
				// if AllWithDefault lists UserRights entries after the default, in the order they
				// were added.
				config.UserRights.Add(newConfig);
				updateUserNamesVM();
				VM.SelectedUserName = VM.UserNames.Last();
				changed();
			}

			/// <summary>
			/// Shows one dialog with the optional name field and the inherit options, and repeats
			/// it until a changed name passes isNewUserNameOk. It returns false on Cancel in any
			/// round. The option objects keep what was entered, so callers read the results from
			/// them.
			/// </summary>
			private bool askUserForOptions(UserOptionStringVM aUserNameOptionOrNull, List<UserOptionBoolVM> aInheritOptionsOrNull = null)
			{
				var options = new List<UserOptionVM>();
				string initialUserName = null;
				if (aUserNameOptionOrNull != null)
				{
					initialUserName = aUserNameOptionOrNull.StringValue;
					options.Add(aUserNameOptionOrNull);
				}

				if (aInheritOptionsOrNull != null)
				{
					options.AddRange(aInheritOptionsOrNull);
				}

				bool askUserAgain;
				do
				{
					string string1OrNull = null;
					string string2OrNull = null;

					if (aUserNameOptionOrNull != null)
					{
						string1OrNull = "Enter a username (format: domain\\username) or a any group name.";
					}

					if (aInheritOptionsOrNull != null)
					{
						string2OrNull = "Select users/groups to inherit rights.";
					}

					if (string1OrNull == null && string2OrNull == null)
					{
						throw new Exception("aString1 == null or aString2==null");
					}

					var ok = GetUserOptions.ShowOkCancelDialog(StringHelper.CombineStrings("\n", string1OrNull, string2OrNull), options.ToArray());

					if (!ok)
					{
						return false;
					}

					askUserAgain = false;
					// An unchanged name is not checked, so editing a user without renaming passes
					// even though that name exists in the config.
					if (aUserNameOptionOrNull != null && aUserNameOptionOrNull.StringValue != initialUserName)
					{
						askUserAgain = !isNewUserNameOk(aUserNameOptionOrNull.StringValue);
						if (askUserAgain)
						{
							DialogHelper.ShowWarning("User Name not allowed (empty or already exists)", "ElvoTra Warning");
						}
					}
				} while (askUserAgain);

				return true;
			}

			/// <summary>
			/// Trims the name, then rejects blank names and names equal to an existing one when
			/// case is ignored. For example, if "Admins" exists, " admins " trims to "admins" and
			/// is refused.
			/// </summary>
			private bool isNewUserNameOk(string aUserName)
			{
				aUserName = aUserName?.Trim();

				if (string.IsNullOrWhiteSpace(aUserName))
				{
					return false;
				}

				if (config.AllWithDefault.Any(x => x.UserName.Equals(aUserName, StringComparison.InvariantCultureIgnoreCase)))
				{
					return false;
				}
				
				return true;
			}

			/// <summary>
			/// Removes the selected config from UserRights and strips its name from every inherit
			/// list, so no config still refers to it. Afterwards nothing is selected and every
			/// right shows Deny.
			/// </summary>
			private void deleteSelectedUser()
			{
				if (DialogHelper.ShowOKCancel("Really delete user \"" + VM.SelectedUser.Name + "\" ?", "ElvoTra Question",
					ElvoTraDialogIcon.Question).IsNoOrCancel())
				{
					return;
				}

				var selectedConfig = getSelectedUserRightConfig();
				config.UserRights.Remove(selectedConfig);
				foreach (var r in config.AllWithDefault)
				{
					r.InheritFromUserNames = r.InheritFromUserNames.Where(x => x != selectedConfig.UserName).ToList();
				}

				updateUserNamesVM();
				selectedUserModelToVM();
				changed();
			}

			private void deactivateUserRights()
			{
				// Only confirms; the removal and closing named in the prompt are left to the
				// OnDeactivate handlers.
				if (DialogHelper.ShowOKCancel(
					"Really deactivate User Rights on this computer?\nThe local file that contains the target folder will be removed\nand this application will be closed.", "ElvoTra Question",
					ElvoTraDialogIcon.Question).IsNoOrCancel())
				{
					return;
				}

				OnDeactivate?.Invoke();
			}

			/// <summary>
			/// A blank search restores the full category list. Otherwise, rights whose UserRight
			/// ToString contains the text, ignoring case, are gathered from every category into one
			/// Search Results category.
			/// </summary>
			private void updateSearch()
			{
				if (string.IsNullOrWhiteSpace(VM.SearchText))
				{
					VM.SelectedUser.UserRightCategories = allUserRightCategories;
				}
				else
				{
					var result = new List<UserRightsCategoryVM>();
					var aSearchText = VM.SearchText;

					var rights = allUserRightCategories.SelectMany(x => x.UserRights)
						.Where(x => x.UserRight.ToString().ContainsIgnoreCase(aSearchText)).ToList();

					var category = new UserRightsCategoryVM("Search Results", rights);
					result.Add(category);
					VM.SelectedUser.UserRightCategories = result;
				}
				// Makes WPF query CanExecute on the commands again after the shown categories
				// change.
				System.Windows.Input.CommandManager.InvalidateRequerySuggested();
			}
		}
	}
