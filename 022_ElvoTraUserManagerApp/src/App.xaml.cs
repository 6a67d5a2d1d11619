/*
 * Starts the app by building a Main in the Startup handler and disposing it on Exit; if
 * construction throws, the app shuts down, showing an error dialog except for
 * UserRightsNotStartedException.
 */
namespace ElvoTra.UserManagerApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public App() { Startup += App_Startup; }

        private void App_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            try
            {
                Main main = new Main();
                // This handler is added only after the constructor returns, so a Main that failed
                // to construct never gets it.
                Exit += (s, e2) => main.Dispose();
            }
            catch (Main.UserRightsNotStartedException)
            {
                Shutdown();
            }
            catch (System.Exception ex)
            {
                ElvoTra.Base.DialogHelper.ShowException("Error starting ElvoTra User Rights Manager", ex);
                Shutdown();
            }
        }
    }
}
