/*
 * Runs a one-shot acquisition: it starts the camera with a SpectralDataRequest as the frame
 * callback, waits until the request holds the first NrOfElementsToAcquire spectra, and stops the
 * acquisition whether that succeeds, fails or is cancelled. Cancellation, a fault in the reading
 * pipe and the optional progress poller all act on or watch the same request task.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.CCDService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    [ExcludeFromCodeCoverage]
    public static class DataAcquisitionStrategy_StartStopDAQ_AcquireFirstElements
    {
        public static async Task<SpectralDataAndAcquisitionSettings> AcquireElements(CCDClient ccdClient, SpectraAcquisitionSettings acquisitionSettings, int NrOfElementsToAcquire,
            CancellationToken cancelToken, IProgress<AcquisitionProgress> progress = null)
        {
            // No counter and no skipped elements, so the request takes the first spectra
            // delivered.
            var dataRequst = new SpectralDataRequest(null, 0, NrOfElementsToAcquire);

            // Cancelling the token cancels the request, which ends the await on its task below.
            var ctr = cancelToken.Register(() =>
            {
                dataRequst.CancelRequest();

            });

            Task acquisitionProgressReporterTask = Task.CompletedTask;

            try
            {
                var infos = await ccdClient.StartAcquisition(acquisitionSettings, dataRequst.ProcessRawData).ConfigureAwait(false);

                // Started only after StartAcquisition returns; if that call throws, the reporter
                // stays a completed task.
                acquisitionProgressReporterTask = StartProgressReporterWhenNeeded(ccdClient, NrOfElementsToAcquire,
                    dataRequst.RequestedSpectralDataTask, progress);

                // A faulted read fails the request so the await below cannot hang; a normal end of
                // reading leaves the request untouched.
                ccdClient.ReadingSpectralDataTask.ContinueWith(readTask =>
                {
                        dataRequst.FailRequest(new Exception("Reading data from CCD pipe ended before Data Request was satisfied", readTask.Exception));

                },TaskContinuationOptions.OnlyOnFaulted) ;//All async... Make sure task excepting is captured in spectral data request Task

                var data = await dataRequst.RequestedSpectralDataTask.ConfigureAwait(false);

                return new SpectralDataAndAcquisitionSettings(data, infos);

            }
            finally
            {
                // Disposed first so a late cancellation can no longer touch the request.
                ctr.Dispose();
                try
                {
                    // By now the request task is complete, or the reporter never started, so the
                    // poll loop ends.
                    await acquisitionProgressReporterTask;
                }
                catch (Exception)
                {
                    // Progress reporting is best effort; it must not prevent stopping or returning data.
                }
                // Runs on every path, including cancellation and failure.
                await ccdClient.StopAcquisition().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Polls the latest data number every 100 ms while the request is pending; the final report
        /// of the full count is made only on success.
        /// </summary>
        private static async Task StartProgressReporterWhenNeeded(CCDClient ccdClient, int nrOfElementsToAcquire, Task dataRequestTask, IProgress<AcquisitionProgress> progress)
        {
            if (progress == null)
            {
                return;
            }

            while (!dataRequestTask.IsCompleted)
            {
                try
                {
                    var spectralData = await SpectroscopyClientSingleton.GetLatestSpectralData(ccdClient.CameraHandleWhenLocked);
                    progress.Report(new AcquisitionProgress((int)spectralData.DataNr,
                        nrOfElementsToAcquire));
                }
                catch (AcquisitionNotActiveException)
                {
                    // Acquisition stopped just now...
                }
                await Task.Delay(100);
            }
            if (dataRequestTask.Status == TaskStatus.RanToCompletion)
                progress.Report(new AcquisitionProgress(nrOfElementsToAcquire,
                    nrOfElementsToAcquire));
        }

    }

    /// <summary>
    /// Progress as a count of spectra acquired out of the total requested.
    /// </summary>
    public struct AcquisitionProgress
    {
        public readonly int Acquired;
        public readonly int ToAcquireTotal;

        public AcquisitionProgress(int acquired, int toAcquireTotal)
        {
            Acquired = acquired;
            ToAcquireTotal = toAcquireTotal;
        }
    }


}
