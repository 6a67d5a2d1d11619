/*
 * Lockable single spectrum sequencer: set SilentSingleSpectrumSettings, then measure with
 * cancellation to get the spectra as strings along with acquisition info.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer.SingleSpectrum
{
    public interface ISingleSpectrumSequencer
    {
        bool Lock();
        void Unlock();
        Task<SpectraAsStringWithAcquisitionInfo> MeasureSingleSpectrumGetResult(CancellationToken ct);
        void SetParameters(SilentSingleSpectrumSettings settings);
    }
}
