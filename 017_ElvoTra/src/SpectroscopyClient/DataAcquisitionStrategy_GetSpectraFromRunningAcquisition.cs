/*
 * Serves, one at a time, requests for spectra from an acquisition that is already running.
 * GetSpectralData creates a SpectralDataRequest and awaits it, while the acquisition side pushes
 * raw frames into ProcessSpectralData, which forwards them to that request until it completes. An
 * optional counter is read at construction so each request can check that new spectra have
 * arrived.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.CCDService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    public class DataAcquisitionStrategy_GetSpectraFromRunningAcquisition
    {
        private readonly ISpectralDataCounter SpectraCounterOrNull;
        /// <summary>
        /// Count 1, taken with a zero wait, so a second concurrent caller is rejected rather than
        /// queued.
        /// </summary>
        private readonly SemaphoreSlim RequestSemaphore;
        private SpectralDataRequest PendingRequestOrNull;
        private readonly uint DataCounterOnStrategyCreation;

        public DataAcquisitionStrategy_GetSpectraFromRunningAcquisition(ISpectralDataCounter spectrumCounterOrNull = null)
        {
            SpectraCounterOrNull = spectrumCounterOrNull;
            DataCounterOnStrategyCreation = 0;

            if (SpectraCounterOrNull != null)
            {
                // Blocks the constructor until the counter answers.
                DataCounterOnStrategyCreation = SpectraCounterOrNull.GetCurrentSpectralDataCount().GetAwaiter().GetResult();
            }

            RequestSemaphore = new SemaphoreSlim(1);
            PendingRequestOrNull = null;

        }

        public async Task<SpectralDataAndSize> GetSpectralData(int elementsToSkip, int elementsToTake)
        {
            if (await RequestSemaphore.WaitAsync(0).ConfigureAwait(false))
            {
                try
                {
                    uint dataCountFromServer = 0;
                    if (SpectraCounterOrNull != null)
                    {
                        dataCountFromServer = await SpectraCounterOrNull.GetCurrentSpectralDataCount().ConfigureAwait(false);
                        // Example: 40 at creation and still 40 now throws; 55 now passes and gives
                        // the request 15.
                        if (dataCountFromServer <= DataCounterOnStrategyCreation)
                        {
                            throw new SpectralDataAcquisitionException($"Data counter ({dataCountFromServer}) did not change since acquisition start ({DataCounterOnStrategyCreation}). Verify that the CCD Fire-Signal is connected correctly.");
                        }
                    }

                    // Without a counter both values are 0, so the request gets 0.
                    PendingRequestOrNull = new SpectralDataRequest(dataCountFromServer - DataCounterOnStrategyCreation, elementsToSkip, elementsToTake);
                    return await PendingRequestOrNull.RequestedSpectralDataTask.ConfigureAwait(false);

                }
                finally
                {
                    // Cleared before the semaphore is released, so frames arriving after
                    // completion are dropped.
                    PendingRequestOrNull = null;
                    RequestSemaphore.Release();
                }
            }

            throw new SpectralDataAcquisitionException("Other SpectralDataRequest is pending");
        }

        public void ProcessSpectralData(IEnumerable<SpectralCCDData<ushort>> data, int sizeX, int sizeY)
        {
            // Frames that arrive when no request is pending are discarded.
            if (PendingRequestOrNull == null)
            {
                return;
            }

            PendingRequestOrNull.ProcessRawData(data, sizeX, sizeY);
        }
    }
}
