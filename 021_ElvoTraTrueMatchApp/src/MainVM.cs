/*
 * Serves as the view model the main window binds to. Its title, current view and welcome-screen
 * flags raise change notification only when a value actually changes. Setting CurrentView also
 * drives ShowWelcomeScreen. The command and child view-model properties are plain auto-properties
 * that Main assigns before it sets the window's DataContext. The window calls
 * OnRecentFileSelectedFromView to pass on a chosen recent file.
 */
using System;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.SpectrumImporter;
using ElvoTra.Base.UserManagement;
using ElvoTra.ParticleScout;
using ElvoTra.TrueMatch;

namespace ElvoTra.TrueMatchApp
{
  internal class MainVM : VMBase
  {
    #region Public Properties
    public string ApplicationTitle
    {
      get => applicationTitle;
      set
      {
        if (applicationTitle != value)
        {
          applicationTitle = value;
          PropChanged(nameof(ApplicationTitle));
        }
      }
    }

    public object CurrentView
    {
      get => currentView;
      set
      {
        if (currentView != value)
        {
          currentView = value;
          PropChanged(nameof(CurrentView));

          // The welcome screen shows exactly when no view is set: assigning any view hides it, and
          // assigning null shows it again. The initial value true matches the initial null view.
          ShowWelcomeScreen = CurrentView == null;
        }
      }
    }

    /// <summary>
    /// No change notification is raised, so this must be assigned before the view binds to it.
    /// </summary>
    public TrueMatchTabbedVM TrueMatchTabbedVM { get; set; }
    public ParticleScoutMainVM ParticleScoutMainVM { get; set; }
    #endregion

    #region Commands
    public ActionCommand ViewTrueMatchDatabaseContentCommand { get; set; }

    public ActionCommand TestAddTrueMatchCommand { get; set; }

    public ActionCommand LoadParticleProjectCommand { get; set; }
    public ActionCommand LoadParticleImageCommand { get; set; }
    public ActionCommand CreateMicroplateItemsCommand { get; set; }
    public ActionCommand ImportParticleScoutZeissCommand_NOTUSED { get; set; }

    public ActionCommand ImportParticleScoutFromASCIICommandDEVELOP { get; set; }
    public ActionCommand ImportParticleScoutFromDirectoryCommandDEVELOP { get; set; }

    /// <summary>
    /// This is a public delegate field, not an event; the window invokes it with a null check, so
    /// leaving it unset makes recent-file clicks do nothing.
    /// </summary>
    public Action<string> OnRecentFileSelectedFromView;
    #endregion

    #region Dependend Properties

    public bool ShowWelcomeScreen
    {
      get { return showWelcomeScreen; }
      set
      {
        if (showWelcomeScreen != value)
        {
          showWelcomeScreen = value;
          PropChanged(nameof(ShowWelcomeScreen));
        }
      }
    }

    /// <summary>
    /// Starts false; Main sets it true only at the end of startup.
    /// </summary>
    public bool ShowWelcomeScreenLabel
    {
      get { return showWelcomeScreenLabel; }
      set
      {
        if (showWelcomeScreenLabel != value)
        {
          showWelcomeScreenLabel = value;
          PropChanged(nameof(ShowWelcomeScreenLabel));
        }
      }
    }
    #endregion

    #region Members and Properties
    string applicationTitle = "ElvoTra TrueMatch";
    object currentView;
    #endregion

    #region public VMs
    /// <summary>
    /// The view is created together with the view model; Main later sets its DataContext to
    /// TrueMatchTabbedVM.
    /// </summary>
    public TrueMatchTabbedView TrueMatchTabbedView { get; } = new TrueMatchTabbedView();
    bool showWelcomeScreen = true;
    #endregion

    public ImportVM ImportVM { get; } = new ImportVM();
    bool showWelcomeScreenLabel = false;
  }
}
