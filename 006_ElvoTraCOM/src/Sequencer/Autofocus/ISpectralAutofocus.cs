/*
 * Spectral autofocus contract combining lock-and-parameter setup, configuration, a cancellable run
 * returning a SequencerExecutionResult, and Unlock.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer.Autofocus
{
    public interface ISpectralAutofocus
    {
        bool LockAndSetParams();
        void Unlock();
        void SetConfig(AutofocusConfiguration aSettings);
        Task<SequencerExecutionResult> PerformAutofocus(CancellationToken cancellationToken);
    }
}
