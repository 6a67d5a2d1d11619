/*
 * Turns administrative operations into text commands for ExecuteAdministrativeAction.
 * EnableSequencer and DisableSequencer report failure as false, while locking and unlocking let
 * exceptions propagate. DisableSequencer and LockSubsystems start the ping-of-life sender, which
 * is built with this object, and Dispose disposes that sender.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.COM.Client
{
    public class ElvoTraControlCOMAdministrativeActions : IWITecControlAdministrativeActions, IDisposable
    {
        private readonly ICOMAdministrative comAdministrativeActions;
        private readonly ElvoTraControlPingOfLifeSender pingOfLifeSender;

        [ExcludeFromCodeCoverage]
        public ElvoTraControlCOMAdministrativeActions(ICOMAdministrative aCOMAdministrativeActions, ILogger aLogger)
        {
            comAdministrativeActions = aCOMAdministrativeActions;
            pingOfLifeSender = new ElvoTraControlPingOfLifeSender(this, aLogger);
        }

        #region IWITecControlAdministrativeActions
        [ExcludeFromCodeCoverage]
        bool IWITecControlAdministrativeActions.EnableSequencer()
        {
            try
            {
                comAdministrativeActions.ExecuteAdministrativeAction("EnableSequencer");
                return true;
            }
            catch
            {
                return false;
            }
        }

        [ExcludeFromCodeCoverage]
        bool IWITecControlAdministrativeActions.DisableSequencer()
        {
            try
            {
                // The sender is started only after the command has succeeded.
                comAdministrativeActions.ExecuteAdministrativeAction("DisableSequencer");
                startPingOfLife();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [ExcludeFromCodeCoverage]
        int IWITecControlAdministrativeActions.LockSubsystems(IEnumerable<string> subSystems)
        {
            // The command is "LockSubSystem" followed by one name per CRLF-separated line; for
            // example, names A and B give "LockSubSystem\r\nA\r\nB". Exceptions from the call
            // propagate, and the reply is parsed as the integer token, so a non-numeric reply
            // throws FormatException after the sender has been started.
            string result = comAdministrativeActions.ExecuteAdministrativeAction("LockSubSystem\r\n" + String.Join("\r\n", subSystems));
            startPingOfLife();
            return int.Parse(result);
        }

        [ExcludeFromCodeCoverage]
        void IWITecControlAdministrativeActions.UnlockSubsystems(int token)
        {
            // Unlike the lock command, the token follows after a single space; for example, token
            // 42 gives "UnlockSubSystem 42".
            comAdministrativeActions.ExecuteAdministrativeAction("UnlockSubSystem " + token.ToString());
        }

        [ExcludeFromCodeCoverage]
        void IWITecControlAdministrativeActions.PingOfLife()
        {
            // A null action makes ElvoTraControlCOMClient send only its header.
            comAdministrativeActions.ExecuteAdministrativeAction(null);
        }
        #endregion

        private void startPingOfLife()
        {
            pingOfLifeSender.Start();
        }

        public void Dispose()
        {
            pingOfLifeSender.Dispose();
        }
    }
}
