using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base
{
    /// <summary>
    /// Answers the dialogs that an action opens, in order, with prepared results, so the action
    /// runs without a user.
    /// </summary>
    public static class DialogUnitTester
    {
        public class DialogUnitTestException : Exception
        {
            public DialogUnitTestException(string aMessage) : base(aMessage)
            {
            }
        }

        private static readonly Queue<ElvoTraDialogUnitTestSettings> simulatedResults = new Queue<ElvoTraDialogUnitTestSettings>();

        public static void Run(Action aAction, params ElvoTraDialogResult[] aResults)
        {
            Run(aAction, aResults.Select(x => new ElvoTraDialogUnitTestSettings(x)).ToArray());
        }

        /// <summary>
        /// Throws when the action leaves any of the results unused.
        /// </summary>
        public static void Run(Action aAction, params ElvoTraDialogUnitTestSettings[] aSettings)
        {
            aSettings.ForEach(x => simulatedResults.Enqueue(x));
            int unused;
            try
            {
                aAction();
            }
            finally
            {
                unused = simulatedResults.Count;
                simulatedResults.Clear();
            }
            if (unused > 0)
                throw new DialogUnitTestException(unused + " simulated dialog result(s) not used");
        }

        /// <summary>
        /// Null when no result is queued; throws when the queued result is not one of the dialog's.
        /// </summary>
        public static ElvoTraDialogUnitTestSettings GetNextSimulatedResultOrNull(ElvoTraDialogResults aResults)
        {
            if (simulatedResults.Count == 0)
                return null;
            var next = simulatedResults.Dequeue();
            if (!aResults.Results.Contains(next.Result))
                throw new DialogUnitTestException("Simulated result " + next.Result + " is not one of the dialog results " + aResults);
            return next;
        }
    }
}
