/*
 * Provides the code-behind of the main window. Outside the designer it registers the window with
 * the taskbar provider. Closing the window shuts down the whole application. Menu handlers pass
 * each request to a shared helper. The recent-files entries are rebuilt each time the File menu
 * opens, and a chosen file is forwarded to the view model's delegate.
 */
using System.ComponentModel;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.UserManagement;
using ElvoTra.ParticleScout.Persistence;

namespace ElvoTra.TrueMatchApp
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : ElvoTraWindow
  {
    public MainWindow()
    {
      InitializeComponent();

      // Taskbar registration is skipped in design mode, where the designer creates the window
      // without a running application.
      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        TaskBarItemProvider.RegisterWindow(this);
      }
    }
    protected override void OnClosed(System.EventArgs e)
    {
      base.OnClosed(e);
      // Ends the whole application once this window has closed, even if other windows are still
      // open.
      Application.Current.Shutdown();
    }
    private void Window_ContentRendered(object sender, RoutedEventArgs e)
    {
      // Runs once the content has rendered and the window size is known, so the window can be
      // moved back on screen and shrunk if it is too large.
      WindowPositionHelper.EnsureWindowIsInScreenAndShrinkIfLarger(this, false);
    }

    private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
    {
      ElvoTraAbout.ShowDialog();
    }

    private void TrueMatchHelpMenuItem_Click(object sender, RoutedEventArgs e)
    {
      ElvoTraHelp.ShowHelpTopic("ElvoTraTrueMatchOverview");
    }

    private void ParticleScoutHelpMenuItem_Click(object sender, RoutedEventArgs e)
    {
      ElvoTraHelp.ShowHelpTopic("ElvoTraParticleScoutOverview");
    }

    private void GCMenuItem_Click(object sender, RoutedEventArgs e)
    {
      System.GC.Collect();
    }

    private void MenuItemExit_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void CustomLogEntryMenuItem_Click(object sender, RoutedEventArgs e)
    {
      CustomUserLogEntry.AddCustomLogfileEntry(null);
    }

    private void FileMenu_SubmenuOpened(object sender, RoutedEventArgs e)
    {
      // The entries are rebuilt on every opening, limited to files with the ParticleScout project
      // extension and to users who hold the project-open right.
      RecentFiles.AddRecentFileMenuItems(FileMenu, ParticleProjectPersistence.ParticleScoutFileExtensionWithoutPoint,
        onRecentFileNameSelection, UserRight.ParticleScoutProjectOpen);
    }

    /// <summary>
    /// Nothing happens when the DataContext is not a MainVM or when its delegate is unset.
    /// </summary>
    private void onRecentFileNameSelection(string aFileName)
    {
      (DataContext as MainVM)?.OnRecentFileSelectedFromView?.Invoke(aFileName);
    }

    private void CreateSupportZIPFileMenuItem_Click(object sender, RoutedEventArgs e)
    {
      ProcessHelper.StartProcessAndBringToFront(ElvoTraDirectories.Instance.CreateSupportZIPExeFile);
    }

    private void ShowLicenseManagerMenuItem_Click(object sender, RoutedEventArgs e)
    {
      Base.Licensing.LicenseManagerDisplayer.ShowLicenseManagerModal();
    }
  }
}
