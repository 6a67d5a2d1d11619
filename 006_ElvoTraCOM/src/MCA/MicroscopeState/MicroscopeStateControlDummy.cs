/*
 * Simulates the beam path state in memory. It starts in Video; the two setters store Raman or
 * Video after an optional 50 ms delay, and GetState returns the stored value. Lock always succeeds
 * and Unlock does nothing.
 */
namespace ElvoTra.COM.MCA.MicroscopeState
{
    using System.Threading;
    using System.Threading.Tasks;
    using ElvoTra.Base;

    public class MicroscopeStateControlDummy : IMicroscopeStateControl
    {
        private readonly bool simulateDelay;
        private MicroscopeState currentState = MicroscopeState.Video;

        public MicroscopeStateControlDummy(bool aSimulateDelay = true)
        {
            simulateDelay = aSimulateDelay;
        }

        Task IMicroscopeStateControl.SetRamanState()
        {
            return setState(MicroscopeState.Raman);
        }

        Task IMicroscopeStateControl.SetVideoState()
        {
            return setState(MicroscopeState.Video);
        }

        private async Task setState(MicroscopeState state)
        {
            Logger.LogInvoke(new { state });
            // The delay is on unless the constructor gets false; without it setState completes
            // synchronously.
            if (simulateDelay)
            {
                await Task.Delay(50);
            }

            this.currentState = state;
            Logger.LogFinished();
        }

        bool IMicroscopeStateControl.Lock()
        {
            return true;
        }

        void IMicroscopeStateControl.Unlock()
        {
        }

        MicroscopeState IMicroscopeStateControl.GetState()
        {
            return this.currentState;
        }
    }
}
