/*
 * On startup, quits at once if no single-instance token is granted; otherwise it sets up WPF and a
 * log file, builds the support ZIP, shows any error except cancellation in a dialog, and then
 * releases the logger and token before shutting down.
 */
using System;
using System.Windows;
using ElvoTra.Base;
using Persistence = ElvoTra.Base.Persistence;

namespace MiviDex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly Guid createSupportZIPFileAppGuid = new Guid("21447403-89A6-4D80-A3E6-A3B6EA1201F1");

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var singleInstanceToken = SingleInstanceToken.CreateOrNullShowAlreadyRunning(createSupportZIPFileAppGuid.ToString(), "MiviDex");
            // A null token ends startup before any setup, so nothing needs disposing on this path.
            if (singleInstanceToken is null)
            {
                this.Shutdown();
                return;
            }

            WPFApplicationHelper.InitializeWPFApplication("MiviDex");
            var appLoggerAndErrorHandler = new AppLoggerAndErrorHandler(Persistence.ElvoTraDirectories.Instance.CreateSupportZIPAppLogfilePath, "SupportZIP");

            try
            {
                // A cancellation ends the work with no dialog; any other exception is shown to the
                // user.
                SupportZIPFile.CreateSupportZIPFile();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                DialogHelper.ShowException("Error creating support ZIP File", ex);
            }
            // The logger is released before the single-instance token, and both are released
            // whether creation succeeded, was cancelled or failed.
            appLoggerAndErrorHandler.Dispose();
            singleInstanceToken.Dispose();
            this.Shutdown();
        }
    }
}
