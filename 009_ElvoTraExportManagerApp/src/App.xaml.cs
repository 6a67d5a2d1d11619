/*
 * Starts the export manager. It sets up the WPF application and the log file, takes the project
 * file from the first command-line argument or from the developer flag, builds Main and shows
 * MainWindow bound to its VM. Closing that window saves the user settings, disposes the log and
 * ends the application. A failure anywhere during start, including while loading the project,
 * shows the exception, disposes the log and shuts down.
 */
using System;
using System.Linq;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.Persistence.WipFileReader;

namespace ElvoTra.ExportManagerApp
{
    /// <summary>
    /// Opens the WIP project named on the command line (or by the developer flag) and shows its
    /// objects with their exports.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            WPFApplicationHelper.InitializeWPFApplication("ElvoTra Export Manager");
            var loggerAndErrorHandler = new AppLoggerAndErrorHandler(ElvoTraDirectories.Instance.ExportManagerAppLogfilePath, "ExportManager");
            try
            {
                // A command-line argument wins over the developer flag. When both are missing, the
                // exception below lands in the catch block.
                var fileName = e.Args.FirstOrDefault() ?? DeveloperFlags.ExportManager.WIPFileName;
                if (fileName == null)
                {
                    throw new ArgumentException("No ElvoTra project given. Start: ElvoTra.ExportManagerApp.exe project.wip");
                }

                var main = new Main(fileName);
                var window = new MainWindow { DataContext = main.VM };
                // The settings are saved and the log closed when the window closes.
                window.Closed += (s, _) =>
                {
                    UserSettingsConfig.SaveInstance();
                    loggerAndErrorHandler.Dispose();
                    // Shutdown ends the application whatever other windows are still open.
                    Shutdown();
                };
                window.Show();
                if (DeveloperFlags.ExportManager.OpenGraphExport)
                {
                    // The dialog gets every graph of the project, not only the selected ones.
                    GraphExporter.ShowDialog(main.VM.Objects.Select(x => x.Object).OfType<TDGraph>().ToArray());
                }
            }
            catch (Exception ex)
            {
                DialogHelper.ShowException("Error starting ElvoTra Export Manager", ex);
                loggerAndErrorHandler.Dispose();
                Shutdown();
            }
        }
    }
}
