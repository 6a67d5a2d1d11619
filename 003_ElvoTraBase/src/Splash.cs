/*
 * Shows a borderless, non-activating splash window and lets startup code update its status text.
 * The current view model and close timer live in static fields, so only the most recent splash
 * receives SetSplashStatus calls. Closing the window clears the view model, so later status
 * updates are ignored.
 */
namespace ElvoTra.Base
{
	using System;
	using System.Windows;
	using System.Windows.Threading;

	public class Splash
	{
		public static readonly object SplashTag = new object();

		private static DispatcherTimer closeTimer;
		private static SplashVM splashVMOrNull;


		public static Window CreateAndShowSplash(
			string aTitle = "ElvoTra Software Starting",
			TimeSpan? aTimeSpanOrNull = null)
		{
			ElvoTraWindow window = new ElvoTraWindow();
			window.Title = aTitle;
			window.Tag = SplashTag;
			window.Owner = WindowHelper.GetActiveWindow();

			// Auto-close applies only when a time span is given: this timer constructor starts the
			// timer at once, and a left click closes the splash early.
			if (aTimeSpanOrNull is TimeSpan aTimeSpan)
			{
				closeTimer = new DispatcherTimer(aTimeSpan, DispatcherPriority.ApplicationIdle, (s, e2) =>
				{
					closeWindowAndStopTimer(window);
				}, Application.Current.Dispatcher);
				window.PreviewMouseLeftButtonDown += (s, e) => { closeWindowAndStopTimer(window); };
			}

			window.SizeToContent = SizeToContent.WidthAndHeight;
			// These settings keep the splash from taking focus or appearing in the taskbar.
			window.Focusable = false;
			window.ShowActivated = false;
			window.WindowStyle = WindowStyle.None;
			window.ResizeMode = ResizeMode.NoResize;
			window.ShowInTaskbar = false;
			window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

			SplashView view = new SplashView();
			splashVMOrNull = new SplashVM()
			{
				Title = aTitle,
				Version = ElvoTraApplicationNameAndVersion.ApplicationBuildVersion,
				BuildFlags = ElvoTraApplicationNameAndVersion.ApplicationBuildFlags,
				Status = "Loading GUI",
			};
			view.DataContext = splashVMOrNull;
			window.Closed += (s, e) => { splashVMOrNull = null; };
			window.Content = view;
			window.Show();

			// Invoke is synchronous, so the empty delegate at Loaded priority returns only after
			// queued work of higher priority, including rendering, has run.
			Dispatcher.CurrentDispatcher?.Invoke(() => { }, DispatcherPriority.Loaded); //Gives the splash the chance to Render

			return window;
		}

		private static void closeWindowAndStopTimer(ElvoTraWindow aWindow)
		{
			// If the window is not loaded, nothing happens and the timer keeps running, so it
			// tries again on its next tick.
			if (aWindow.IsLoaded)
			{
				aWindow.Close();
				closeTimer?.Stop();
			}
		}

		public static void SetSplashStatus(string aStatus)
		{
			if (splashVMOrNull is SplashVM splashVM)
			{
				splashVM.Status = aStatus;
			}
		}
	}

	internal class SplashVM : VMBase
	{
		private string title, status, version, buildFlags;
		public string Title
		{
			get => title;
			set
			{
				// Notification is raised only when the value actually differs, as in the other
				// setters.
				if (title != value)
				{
					title = value;
					PropChanged();
				}
			}
		}
		public string Status
		{
			get => status;
			set
			{
				if (status != value)
				{
					status = value;
					PropChanged();
				}
			}
		}
		public string Version
		{
			get => version;
			set
			{
				if (version != value)
				{
					version = value;
					PropChanged();
				}
			}
		}
		public string BuildFlags
		{
			get => buildFlags;
			set
			{
				if (buildFlags != value)
				{
					buildFlags = value;
					PropChanged();
				}
			}
		}
	}
}
