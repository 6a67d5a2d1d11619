/*
 * Bindable state for the database manager view: the license flag, the current configurator and the
 * commands that DatabaseManager.createVM fills in. Only ConfigurationVM raises a change
 * notification, and only when a different instance is assigned.
 */
using ElvoTra.Base;
using ElvoTra.Base.UserManagement;

namespace ElvoTra.TrueMatch
{
  public class DatabaseManagerVM : VMBase
  {
    /// <summary>
    /// Copied from the static license flag when the VM is built, so later changes to that flag do
    /// not reach the view.
    /// </summary>
    public bool IsLicensed { get; set; }
    
    private DatabaseConfiguratorVM configurationVM;
    public DatabaseConfiguratorVM ConfigurationVM
    {
      get => configurationVM;
      set
      {
        if (configurationVM != value)
        {
          configurationVM = value;
          PropChanged();
        }
      }
    }

    public ActionCommand ManageCommand { get; set; }

    public ActionCommand InstallExistingDatabaseCommand { get; set; }
    public ActionCommand HowToBuySTJapanCommand { get; set; }
    public ActionCommand InstallExistingDatabaseWithUnloadCommand { get; set; }
    public ActionCommand CreateNewDatabaseCommand { get; set; }
    public ActionCommand<DatabaseInstanceVM> RemoveDatabaseCommand { get; set; }
    public ActionCommand<DatabaseInstanceVM> RenameDatabaseCommand { get; set; }

    public ActionCommand InstallSTJapanAccessFileCommand { get; set; }
    public ActionCommand BrowseSTJapanAccessFileFolderCommand { get; set; }

    public ActionCommand CreateBackupCommand { get; set; }
    public ActionCommand RestoreBackupCommand { get; set; }
  }
}
