/*
 * Starts the license manager as a single-instance WPF app. It takes an instance token, sets up WPF
 * and logging, builds the license manager, and shows a window bound to its view model; the token
 * and logger live until that window closes or startup throws.
 */
using System;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.Base.Licensing;
using ElvoTra.Base.Persistence;

namespace ElvoTra.LicenseManagerApp
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// A null token means none was obtained, so this instance exits before any setup.
			var singleInstanceToken = SingleInstanceToken.CreateOrNullShowAlreadyRunning(LicenseManagerDisplayer.LicenseManagerGuid.ToString(), "ElvoTra License Manager");
			if (singleInstanceToken is null)
			{
				Shutdown();
				return;
			}

			WPFApplicationHelper.InitializeWPFApplication("ElvoTra License Manager");

			var loggerAndErrorHandler = new AppLoggerAndErrorHandler(ElvoTraDirectories.Instance.LicenseManagerAppLogfilePath, "LicenseManager");
			try
			{
				// Null ends startup quietly, without the exception dialog below.
				var licenseManager = LicenseManagerDisplayer.CreateLicenseManagerShowFileException();
				if (licenseManager is null)
				{
					Shutdown();
					return;
				}

				var window = new MainWindow
				             {
					             DataContext = licenseManager.VM,
					             Title = LicenseManagerDisplayer.Title
				             };

				// Ties the token's and logger's lifetime to the window, then ends the application.
				window.Closed += (s, _) =>
				                 {
					                 singleInstanceToken.Dispose();
					                 loggerAndErrorHandler.Dispose();

					                 Shutdown();
				                 };

				window.Show();
			}
			catch (Exception ex)
			{
				// Any failure while building the manager or window gets the same cleanup as a
				// normal close.
				DialogHelper.ShowException("Error starting ElvoTra License Manager", ex);

				singleInstanceToken?.Dispose();
				loggerAndErrorHandler?.Dispose();

				Shutdown();
			}
		}
	}
}
