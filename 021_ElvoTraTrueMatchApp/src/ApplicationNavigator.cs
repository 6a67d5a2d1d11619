/*
 * Switches the main window between an empty startup state, a TrueMatch view and a ParticleScout
 * view, keeping one current mode and rebuilding the window title whenever the mode or the
 * ParticleScout project file info changes. Each Switch method closes the previous mode first: a
 * ParticleScout project is cleared, and open TrueMatch tabs are closed through CloseAllAskUser,
 * before the new view is set. User rights and the ParticleScout close prompt are checked only in
 * the IsSwitchTo...Ok methods; the Switch methods check neither.
 */
using ElvoTra.Base;
using ElvoTra.Base.UserManagement;
using ElvoTra.ParticleScout;
using ElvoTra.TrueMatch;
using System.Windows;

namespace ElvoTra.TrueMatchApp
{
	class ApplicationNavigator
	{
		readonly Navigation navigation;
		readonly MainVM mainVM;
		readonly ParticleScoutMain particleScoutIntegrator;
		/// <summary>
		/// Starts as Startup, the enum's first value, so the title set in the constructor is the
		/// startup title.
		/// </summary>
		ApplicationMode currentMode;

		public ApplicationNavigator(MainWindow aMainWindow, MainVM aMainVM, ParticleScoutMain aParticleScoutIntegrator, TrueMatchTabbed aTrueMatchTabbed)
		{
			registerCancelWindowCloseIfNotAllowed(aMainWindow);

			aParticleScoutIntegrator.MainVM.ProjectFileInfoVM.OnChanged += () => setApplicationTitle();
			// Closing the last TrueMatch tab returns the window to the empty startup view.
			aTrueMatchTabbed.Navigation.OnVMClosed += () => switchToStartupIfNoTrueMatchTabOpen();

			navigation = aTrueMatchTabbed.Navigation;
			particleScoutIntegrator = aParticleScoutIntegrator;
			mainVM = aMainVM;

			setApplicationTitle();
		}		

		void registerCancelWindowCloseIfNotAllowed(Window aWindow)
		{
			aWindow.Closing += (s, e) =>
				{
					// If another Closing handler has already cancelled, return without asking, so
					// the user is not prompted about a ParticleScout project for a close that will
					// not happen.
					if (e.Cancel)
						return;
					if (!isCloseAllOk())
						e.Cancel = true;
				};
		}

		void setApplicationTitle()
		{
			var result = "";
			if (currentMode == ApplicationMode.Startup)
				result = "ElvoTra TrueMatch/ParticleScout";
			else if (currentMode == ApplicationMode.TrueMatch)
				result = "ElvoTra TrueMatch";
			else if (currentMode == ApplicationMode.ParticleScout)
			{
				result = "ElvoTra ParticleScout";
				string fileNameText = null;
				var projectFileInfoVM = particleScoutIntegrator.MainVM.ProjectFileInfoVM;
				// The file name prefix only appears in ParticleScout mode and only when non-blank,
				// e.g. "a.witscout* - ElvoTra ParticleScout".
				if (!string.IsNullOrWhiteSpace(projectFileInfoVM.DisplayFileNameWithChanged))
					fileNameText = projectFileInfoVM.DisplayFileNameWithChanged + " - ";
				if (fileNameText != null)
					result = fileNameText + result;
			}

			// Every mode's title gets a space and the build version string appended.
			mainVM.ApplicationTitle = result + " " + ElvoTraApplicationNameAndVersion.ApplicationBuildVersionAndOptionalFlags;
		}

		void switchToStartupIfNoTrueMatchTabOpen()
		{
			// A missing TrueMatchTabbedVM counts as having no open tab, so it also leads to the
			// startup view.
			if (mainVM.TrueMatchTabbedVM?.Navigation.IsEmpty ?? true)
				SwitchToStartup();
		}

		public void SwitchToParticleScout()
		{
			if (currentMode == ApplicationMode.ParticleScout)
				return;
			Logger.LogWithCall();

			// The connect step runs before the previous mode is closed and before the view is
			// swapped.
			particleScoutIntegrator.ConnectToElvoTraControl();
			closeCurrentMode();
			mainVM.CurrentView = particleScoutIntegrator.MainVM.MainView;
			currentMode = ApplicationMode.ParticleScout;
			
			setApplicationTitle();
		}

		public void SwitchToTrueMatch()
		{
			if (currentMode == ApplicationMode.TrueMatch)
				return;
			Logger.LogWithCall();

			closeCurrentMode();
			mainVM.CurrentView = mainVM.TrueMatchTabbedView;
			currentMode = ApplicationMode.TrueMatch;
			
			setApplicationTitle();
		}

		public void SwitchToStartup()
		{
			// Unlike the other two switches this one has no early return, so calling it while
			// already in Startup still logs, runs closeCurrentMode (which does nothing there) and
			// resets the title.
			Logger.LogWithCall();

			closeCurrentMode();
			mainVM.CurrentView = null;
			currentMode = ApplicationMode.Startup;
			
			setApplicationTitle();
		}

		void closeCurrentMode()
		{
			if (currentMode == ApplicationMode.ParticleScout)
				particleScoutIntegrator.ClearProject();
			if (currentMode == ApplicationMode.TrueMatch && !navigation.VM.IsEmpty)
				navigation.CloseAllAskUser();			
		}

		public bool IsSwitchToTrueMatchOk()
		{
			// A missing right shows an information dialog and blocks the switch before any close
			// prompt can appear.
			if (!UserRightsProvider.IsFeatureAllowed(UserRight.TrueMatch))
			{
				DialogHelper.ShowInformation("Current User has no rights to use TrueMatch.", "ElvoTra Information");
				return false;
			}
			return isCloseParticleScoutOk();
		}

		bool isCloseParticleScoutOk()
		{
			// The user is asked only when ParticleScout is the current mode; in any other mode,
			// leaving ParticleScout is allowed without a prompt.
			return currentMode != ApplicationMode.ParticleScout || particleScoutIntegrator.IsProjectCloseOkAskUser();
		}

		public bool IsSwitchToParticleScoutOk()
		{
			if (!UserRightsProvider.IsFeatureAllowed(UserRight.ParticleScout))
			{
				DialogHelper.ShowInformation("Current User has no rights to use ParticleScout.", "ElvoTra Information");
				return false;
			}
			return isCloseTrueMatchOk();
		}

		bool isCloseTrueMatchOk()
		{
			return true;
		}

		bool isCloseAllOk()
		{
			return isCloseTrueMatchOk() && isCloseParticleScoutOk();
		}

		enum ApplicationMode
		{
			Startup,
			TrueMatch,
			ParticleScout
		}
	}
}
