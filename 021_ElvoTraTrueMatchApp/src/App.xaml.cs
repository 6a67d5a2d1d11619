/*
 * Starts the WPF application only if it obtains a single-instance token keyed by the app GUID;
 * otherwise it forwards the command-line file names to the running instance and shuts down. With a
 * token, it constructs Main and ties both objects' disposal to application exit. Startup failures
 * are shown in dialogs before shutdown.
 */
using System;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.TrueMatch;

namespace ElvoTra.TrueMatchApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Main main;
            // A null token means this process is not the single instance; the file names have
            // already been forwarded by then.
            SingleInstanceToken aSingleInstanceToken = tryCreateSingleInstanceOrSendToOtherInstance();
            if (aSingleInstanceToken == null)
            {
                Shutdown();
                return;
            }
            else
            {
                try
                {

                    main = new Main();
                    // Attached only after Main is built, so on normal exit both the token and Main
                    // are disposed.
                    Exit += (s, e2) =>
                    {
                        aSingleInstanceToken?.Dispose();
                        main?.Dispose();
                    };

                }
                catch (TrueMatch52Or53AlreadyRunningException tmre)
                {
                    DialogHelper.ShowWarning(tmre.Message,
                        "ElvoTra Warning",
                        tmre.ToString());
                    Shutdown();
                }
                catch (Exception ex)
                {
                    // The Exit handler is never attached when Main's constructor throws, so the
                    // token is released here directly.
                    aSingleInstanceToken?.Dispose();
                    DialogHelper.ShowException("Error starting TrueMatch",
                        ex);
                    Shutdown();
                }

            }
        }

        private static SingleInstanceToken tryCreateSingleInstanceOrSendToOtherInstance()
        {
            SingleInstanceToken aSingleInstanceToken = SingleInstanceToken.CreateOrNullShowException(TrueMatchInfrastructure.TrueMatchAppGUID.ToString());

            if (aSingleInstanceToken == null)
            {
                // Runs only when token creation returned null.
                DataExchangeWithOtherTrueMatch.SendFileNameToOtherInstanceOrShowWarning(CommandLineArgsHelper.GetFileNamesFromCommandLine(true));
                return null;
            }
            return aSingleInstanceToken;
        }
    }

    /// <summary>
    /// Caught separately at startup so it shows as a warning rather than the generic error dialog.
    /// </summary>
    [Serializable]
    class TrueMatch52Or53AlreadyRunningException : Exception
    {
        public TrueMatch52Or53AlreadyRunningException()
        {
        }

        public TrueMatch52Or53AlreadyRunningException(string message) : base(message)
        {
        }

        public TrueMatch52Or53AlreadyRunningException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected TrueMatch52Or53AlreadyRunningException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

}
