/*
 * Controls the true surface sequencer by hand: clearing the stored surface, adding a point,
 * reading the point count and moving to the surface. The three trigger parameters are registered
 * with the COMComponentLockBase base, and each method that fires a trigger calls verifyLocked
 * first. GotoSurface fires its trigger and then polls a running flag until it clears. A non-empty
 * result string then becomes an ElvoTraControlTrueSurfaceManualException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer
{
    public class ElvoTraControlTrueSurfaceManualException : Exception
    {
        public ElvoTraControlTrueSurfaceManualException(string message) : base(message)
        { }
    }

    public class ElvoTraControlManualTrueSurface : COMComponentLockBase, IManualTrueSurface
    {
        private readonly ICOMTriggerParameter cleanSurface;
        private readonly ICOMTriggerParameter gotoSurface;
        private readonly ICOMTriggerParameter addPoint;
        private readonly ICOMIntParameter getNumberOfSurfacePoints;
        private readonly ICOMStringParameter errorString;
        private readonly ICOMBoolParameter isRunning;
        private readonly IWITecControlParameterLocker parameterLocker;

        public ElvoTraControlManualTrueSurface(IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker) : base(aParameterLocker)
        {
            parameterLocker = aParameterLocker;

            cleanSurface = aComParameters.GetTriggerParameter("UserParameters|SequencerTrueSurface|ClearSurfaceWithoutAsking");
            gotoSurface = aComParameters.GetTriggerParameter("UserParameters|SequencerTrueSurface|GotoSurface");
            addPoint = aComParameters.GetTriggerParameter("UserParameters|SequencerTrueSurface|ManualLearning|AddPoint");
            getNumberOfSurfacePoints = aComParameters.GetIntParameter("UserParameters|SequencerTrueSurface|CurrentNumberOfSurfacePoints");
            isRunning = aComParameters.GetBoolParameter("MultiComm|SequencerTrueSurface|GotoSurfaceIsRunning");
            errorString = aComParameters.GetStringParameter("MultiComm|SequencerTrueSurface|GotoSurfaceResult");
            
            // Only the triggers are registered here; the point count, running flag and result
            // string are not in this list.
            addParameterToLock(cleanSurface);
            addParameterToLock(gotoSurface);
            addParameterToLock(addPoint);
        }

        public void AddPoint()
        {
            Logger.LogWithCall();
            verifyLocked();
            addPoint.ExecuteTrigger();
        }

        public void CleanSurface()
        {
            Logger.LogWithCall();
            verifyLocked();
            cleanSurface.ExecuteTrigger();
        }

        public async Task GotoSurface(CancellationToken ct)
        {
            Logger.LogInvoke();
            verifyLocked();
            gotoSurface.ExecuteTrigger();

            // Because this is a do-while, the first check comes after a 100 ms wait and checks
            // repeat every 100 ms; cancelling the token makes Task.Delay throw, which ends the
            // wait without reading the result.
            do
            {
                // With ConfigureAwait(false), the rest of the method may continue on a thread-pool
                // thread rather than the caller's context.
                await Task.Delay(100, ct).ConfigureAwait(false);
            }
            while (isRunning.GetValue());

            // A null or empty result string counts as success.
            if (string.IsNullOrEmpty(errorString.GetValue()) == false)
            {
                throw new ElvoTraControlTrueSurfaceManualException("Unable to move to surface, Error: " + errorString.GetValue());
            }

            Logger.LogFinished();
        }

        /// <summary>
        /// Reads the count directly, with no verifyLocked check, unlike the trigger methods.
        /// </summary>
        public int GetNumberOfSurfacePoints()
        {
            return getNumberOfSurfacePoints.GetValue();
        }
    }
}
