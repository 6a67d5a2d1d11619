/*
 * Gathers a fixed number of spectra from batches fed in through ProcessRawData and completes a
 * task with them. Each spectrum passes a number filter and then a skip countdown before it is
 * kept. The task can also be canceled or failed from outside, and once it is complete in any way,
 * further batches are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvoTra.CCDService.Contracts;
using ElvoTra.SpectroscopyClient;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    public class SpectralDataRequest
    {
        private readonly uint? firstRelevantSpectralDataNumberOrNull;
        private int DataElementsToSkip;
        private readonly int DataElementsToKeep;
        private readonly List<SpectralCCDData<ushort>> CollectedSpectralDataElements;
        private readonly TaskCompletionSource<SpectralDataAndSize> RequestFilled;


        public SpectralDataRequest(uint? aCurrentHWSpectrumNumberOrNull, int nrToSkip, int nrToGet)
        {
            this.firstRelevantSpectralDataNumberOrNull = aCurrentHWSpectrumNumberOrNull;
            // A negative skip count acts as zero, and a request for zero or fewer spectra
            // completes at once with an empty 0 by 0 result.
            this.DataElementsToSkip = Math.Max(0, nrToSkip);
            DataElementsToKeep = nrToGet;

            CollectedSpectralDataElements = new List<SpectralCCDData<ushort>>();
            RequestFilled = new TaskCompletionSource<SpectralDataAndSize>();

            if (DataElementsToKeep <= 0)
            {
                RequestFilled.TrySetResult(new SpectralDataAndSize(Enumerable.Empty<SpectralCCDData<ushort>>(),0,0));
            }
        }

        public Task<SpectralDataAndSize> RequestedSpectralDataTask => RequestFilled.Task;
        
        public void CancelRequest()
        {
            RequestFilled.TrySetCanceled();
        }

        public void FailRequest(Exception aException)
        {
            RequestFilled.TrySetException(aException);
        }

        public void ProcessRawData(IEnumerable<SpectralCCDData<ushort>> spectralData, int dataSizeX, int dataSizeY)
        {
            foreach (var singleSpectrum in spectralData)
            {
                if (RequestFilled.Task.IsCompleted)
                {
                    return;
                }

                AddSpectralData(singleSpectrum, dataSizeX, dataSizeY);
            }
        }

        /// <summary>
        /// With a first number of 10, two to skip and three to get, spectra 9 and 10 are dropped,
        /// 11 and 12 are skipped, and 13, 14 and 15 fill the request; the filter runs before the
        /// countdown, so dropped spectra do not use up skips.
        /// </summary>
        private void AddSpectralData(SpectralCCDData<ushort> aSpectralData, int sizeX, int sizeY)
        {
            //skip if below first relevant number
            if (firstRelevantSpectralDataNumberOrNull != null && aSpectralData.DataNr <= firstRelevantSpectralDataNumberOrNull)
            {
                return;
            }

            //if skip enabled, count down to not skip
            if (DataElementsToSkip > 0)
            {
                DataElementsToSkip--;
                return;
            }


            CollectedSpectralDataElements.Add(aSpectralData);

            if (CollectedSpectralDataElements.Count == DataElementsToKeep)
            {
                // The result takes the sizes of the batch that held the last collected spectrum.
                RequestFilled.TrySetResult(new SpectralDataAndSize(CollectedSpectralDataElements, sizeX, sizeY));
            }
        }
        
    }
}
