/*
 * Opens the COM connection to ElvoTraControl while a cancellable progress display is shown. It
 * then wraps the client in three interfaces that share one administrative-actions object:
 * parameters with polling, parameter locking, and admin actions. The connector keeps the client in
 * a field so that Dispose can release it. A failed or cancelled connect gives null instead of
 * throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM;
using ElvoTra.COM.Client;

namespace ElvoTra.ParticleScout.ElvoTraControl
{
    public class Connector : IDisposable
    {
        private readonly ILogger logger;
        private ElvoTraControlCOMClient comClient;

        public Connector(ILogger aLogger)
        {
            logger = aLogger;
        }

        public ElvoTraControlInterfaces ConnectWithProgress()
        {
            // The progress callback fills this in. It stays null on cancellation or on any other
            // exception, and callers read null as "not connected".
            ElvoTraControlInterfaces newInterfaces = null;
            
            try
            {
                ProgressHelper.Show("Connecting to ElvoTraControl", async progress =>
                {
                    // The token comes from the progress display, so the user's cancel reaches the
                    // COM connect call.
                    CancellationTokenSource cts = progress.GetOrCreateCTS();

                    newInterfaces = await connect(progress.MainText, cts.Token);
                    
                }); 
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                DialogHelper.ShowWarning("Unable to connect to ElvoTraControl, Exception: " + e, "ElvoTra Warning");
            }

            return newInterfaces;
        }

        private async Task<ElvoTraControlInterfaces> connect(IProgress<string> progress, CancellationToken ct)
        {
            // Stored in a field and not a local variable, because Dispose must release this client
            // later. A second successful call overwrites the field without disposing the earlier
            // client.
            comClient = await COM.Connector.ConnectToElvoTraControl(progress, ct, "ParticleScout");

            // One instance serves two roles: the parameter locker uses it, and it is also returned
            // as AdminActions, so both work on the same client.
            ElvoTraControlCOMAdministrativeActions comAdminActions = new ElvoTraControlCOMAdministrativeActions(comClient, logger);
          
            return new ElvoTraControlInterfaces(
                new ElvoTraControlParameters(comClient, new COMParameterPoller(250)), 
                new ElvoTraControlParameterLocker(comAdminActions), 
                comAdminActions);            
        }

        public void Dispose()
        {
            // Clearing the field makes a repeated Dispose call do nothing.
            comClient?.Dispose();
            comClient = null;
        }
    }

    public class ElvoTraControlInterfaces
    {
        /// <summary>
        /// Plain holder for the three interfaces that a connection produces. It is immutable after
        /// construction.
        /// </summary>
        public ElvoTraControlInterfaces(
            IWITecControlParameters aParameters, 
            IWITecControlParameterLocker aParameterLocker, 
            IWITecControlAdministrativeActions aAdminActions)
        {
            Parameters = aParameters;
            ParameterLocker = aParameterLocker;
            AdminActions = aAdminActions;
        }

        public IWITecControlParameters Parameters { get; }
        public IWITecControlAdministrativeActions AdminActions { get; }
        public IWITecControlParameterLocker ParameterLocker { get; }
    }
}
