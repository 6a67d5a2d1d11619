/*
 * Checks whether the control program is running and opens a COM client to it.
 * ConnectToElvoTraControl first retries Connect until it succeeds. It then retries reading a known
 * string parameter until the parameter interface answers. Progress is reported before each phase,
 * and the client is returned only after both loops end.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public static class Connector
    {
        public static bool IsElvoTraControlRunning()
        {
            // Checks by process name only, so any process with that name counts.
            return Process.GetProcessesByName("ElvoTraControl").Any();
        }

        public static async Task<ElvoTraControlCOMClient> ConnectToElvoTraControl(IProgress<string> aProgress, CancellationToken ct, string aApplicationIdentifier)
        {
            var comClient = new ElvoTraControlCOMClient(new ClientIdentifierClass(aApplicationIdentifier), null);
            aProgress.Report("Connect to ElvoTraControl");
            await connect(comClient, aProgress, ct).ConfigureAwait(false);
            aProgress.Report("Wait for ElvoTraControl Parameter Ready");
            await waitForParameterReady(comClient, ct).ConfigureAwait(false);
            return comClient;
        }

        private static async Task connect(IWITecControlCOMClient comClient, IProgress<string> aProgress, CancellationToken ct)
        {
            // Each failed Connect is retried after 3 seconds. The 61st failure throws, so the wait
            // ends after 60 delays, about three minutes.
            int connectionAttempt = 0;
            while (true)
            {
                try
                {
                    comClient.Connect();
                    break;
                }
                catch
                {
                    // ignored
                }

                connectionAttempt++;
                aProgress.Report("Connecting to ElvoTraControl, attempt " + connectionAttempt);
                if (connectionAttempt > 60)
                {
                    throw new ElvoTraControlCOMConnectorException(
                        "Timeout Connecting to ElvoTraControl. Make sure no additional COM AddOn is installed. Reinstall ElvoTraControl.");
                }

                // Cancelling the token ends the delay with an exception, which leaves the loop.
                await Task.Delay(3000, ct);
            }
        }

        private static async Task waitForParameterReady(IWITecControlCOMClient comClient, CancellationToken ct)
        {
            IWITecControlParameters p = new ElvoTraControlParameters(comClient, null);
            // The sixth failed read throws, after five one-second delays, so the wait lasts about
            // five seconds.
            int waitForParameterReadyAttempt = 0;
            while (true)
            {
                try
                {
                    // Reading succeeds only once the parameter interface answers, and the returned
                    // parameter itself is not used.
                    p.GetStringParameter("ApplicationControl|FileNameToAppendToProject");
                    break;
                }
                catch
                {
                    // ignored
                }

                waitForParameterReadyAttempt++;
                if (waitForParameterReadyAttempt > 5)
                {
                    throw new ElvoTraControlCOMConnectorException(
                        "Timeout Connecting to ElvoTraControl waiting for Parameter ready. Make sure no additional COM AddOn is installed. Reinstall ElvoTraControl.");
                }

                await Task.Delay(1000, ct);
            }
        }
    }
}
