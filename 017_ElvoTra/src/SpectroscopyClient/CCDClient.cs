/*
 * Wraps one CCD camera for a client. A CCDClient is created only after the camera service reports
 * the camera configured and online, and sensor information and features have been read once
 * through a short-lived handle. Lock then holds a second handle for the client's lifetime.
 * StartAcquisition needs that lock: it sends the settings, starts a series and reads spectra from
 * a pipe on a background task, and StopAcquisition aborts the series and then cancels and awaits
 * that task. The nullable handle and the cancellation token source are the shared state that mark
 * "locked" and "acquisition running".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.Base.WCF;
using ElvoTra.CCDService.Contracts;
using ElvoTra.CCDService.Contracts.Configuration;
using ElvoTra.InstrumentationService.Contracts;
using ElvoTra.SpectrumEvaluation;
using static ElvoTra.Base.ElvoTraExceptionHelper;

namespace ElvoTra.SpectroscopyClient
{
    public struct CCDSettingsAndProgress
    {
        public readonly SpectraAcquisitionSettings Settings;
        public readonly int NrOfAcquisitions;

        public readonly IProgress<AcquisitionProgress> AcqProgres;

        /// <summary>
        /// Reports 0 of the requested acquisitions at once, so the string progress shows a line
        /// before the first acquisition arrives. Progress&lt;T&gt; captures the synchronization
        /// context that is current when this constructor runs and posts later reports to it.
        /// </summary>
        public CCDSettingsAndProgress(CCDClient client, SpectraAcquisitionSettings settings, int acquisitions, IProgress<string> progress)
        {
            Settings = settings;
            NrOfAcquisitions = acquisitions;
            AcqProgres = new Progress<AcquisitionProgress>(acq =>
            {
                progress.Report(AcquisitionProgressToString(client, settings, acq));
            });
            AcqProgres.Report(new AcquisitionProgress(0, acquisitions));
        }

        /// <summary>
        /// Example: an Image task at 2 seconds with 3 of 10 acquired gives "&lt;camera id&gt;:
        /// Images @ 2s - 3 / 10". Any other task puts "Spectra " plus the binning mode's display
        /// name in place of "Images".
        /// </summary>
        private static string AcquisitionProgressToString(CCDClient client, SpectraAcquisitionSettings settings, AcquisitionProgress progress)
        {
            var acquisitionMode = settings.AcquisitionTask == ElvoTra.CCDService.Contracts.Configuration.CCDTask.Image ? "Images" : "Spectra " + settings.BinningMode.DisplayName;
            return $"{client.SensorInfo.CameraIdentifier}: {acquisitionMode} @ {settings.IntegrationTime.Seconds}s - {progress.Acquired} / {progress.ToAcquireTotal}";
        }
    }

    public class CCDInfoAndSpectralData
    {
        public readonly CameraSensorInformation ccdInfo;
        public readonly SpectralDataAndAcquisitionSettings spectralDataAndSettings;

        public CCDInfoAndSpectralData(CameraSensorInformation ccdInfo, SpectralDataAndAcquisitionSettings spectralDataAndSettings)
        {
            this.ccdInfo = ccdInfo;
            this.spectralDataAndSettings = spectralDataAndSettings;
        }
    }

    public class CCDClient
    {
        /// <summary>
        /// Carries the two values that getInfos reads into the private constructor.
        /// </summary>
        private record SensorInfoAndCameraFeatures(CameraSensorInformation SensorInfo, CameraFeatures Features);

        private readonly CCDNumber ccdNumber;
        /// <summary>
        /// Sent with every handle request so the service can tell this client apart; fixed for the
        /// lifetime of the object.
        /// </summary>
        private readonly Guid ClientID;
        /// <summary>
        /// Non-null exactly while this client holds a lock. Only the constructor, Lock and Unlock
        /// assign it.
        /// </summary>
        private int? ClientHandleWhenLocked;
        private Task<ReadSpectralDataFromPipe.Result> ReadFromPipeTask;
        /// <summary>
        /// Non-null from a StartAcquisition that got past sending settings until StopAcquisition or
        /// a failed start clears it. Its presence blocks a second start.
        /// </summary>
        private CancellationTokenSource CancelReadFromPipeTask;

        /// <summary>
        /// Uses a fresh Guid on each call. Not-available and not-lockable failures become a warning
        /// dialog and a null result. Any other exception is rethrown from inside the catch and
        /// faults the returned task.
        /// </summary>
        public static async Task<CCDClient> GetLockedClientOrShowError(CCDNumber aCCDNumber)
        {
            try
            {
                var aClient = await GetClientAsync(aCCDNumber, Guid.NewGuid());
                await aClient.Lock();
                return aClient;
            }
            catch (Exception e)
            {
                DialogHelper.ShowWarning(GetLockingExceptionOrThrow(e), "ElvoTra Warning");
                return null;
            }
        }

        public static string GetLockingExceptionOrThrow(Exception e)
        {
            if (e is CCDCameraNotAvailableException || e is CCDCameraNotLockableException)
            {
                return e.Message;
            }
            else
            {
                ThrowExceptionKeepStackTrace(e);
                return "";
            }
        }

        public static async Task<CCDClient> GetClientAsync(CCDNumber aCCDNumber, Guid aClientId)
        {
            // The non-short-circuit & awaits both queries even when the first one returns false.
            // The camera must be both configured and online, or CCDCameraNotAvailableException is
            // thrown.
            if (!(await SpectroscopyClientSingleton.IsCCDServiceInstanceAvailable(aCCDNumber.Number).ConfigureAwait(continueOnCapturedContext: false) & await SpectroscopyClientSingleton.IsCCDServiceInstanceOnline(aCCDNumber.Number).ConfigureAwait(continueOnCapturedContext: false)))
            {
                throw new CCDCameraNotAvailableException($"CCD {aCCDNumber.Number} is not configured or not connected");
            }
            return new CCDClient(await getInfos(aCCDNumber.Number, aClientId).ConfigureAwait(continueOnCapturedContext: false), aCCDNumber, aClientId);
        }

        /// <summary>
        /// Takes a temporary handle only to read sensor information and features. The handle is
        /// released in finally whether or not the reads succeed. A value of 0 means no handle was
        /// obtained, so nothing is released when GetCCDClientHandle itself fails. The release
        /// blocks the calling thread until it completes.
        /// </summary>
        private static async Task<SensorInfoAndCameraFeatures> getInfos(int aCCDNumber, Guid ClientID)
        {
            int aHandle = 0;
            try
            {
                aHandle = await SpectroscopyClientSingleton.GetCCDClientHandle(aCCDNumber, ClientID).ConfigureAwait(continueOnCapturedContext: false);
                var SensorInfo = await SpectroscopyClientSingleton.GetSensorInformation(aHandle).ConfigureAwait(continueOnCapturedContext: false);
                var Features = await SpectroscopyClientSingleton.GetCameraFeatures(aHandle).ConfigureAwait(continueOnCapturedContext: false);
                return new(SensorInfo, Features);
            }
            finally
            {
                if (aHandle != 0)
                {
                    SpectroscopyClientSingleton.ReleaseCCDClientHandle(aHandle).GetAwaiter().GetResult();
                }
            }
        }

        private CCDClient(SensorInfoAndCameraFeatures aInfos, CCDNumber aCCDNumber, Guid aClientId)
        {
            ccdNumber = aCCDNumber;
            ClientID = aClientId;
            SensorInfo = aInfos.SensorInfo;
            CameraFeatures = aInfos.Features;
            ClientHandleWhenLocked = null;
            // Starting with a completed task lets callers await ReadingSpectralDataTask before any
            // acquisition has run.
            ReadFromPipeTask = Task.FromResult(ReadSpectralDataFromPipe.Result.PipeConnectionClosed);
            CancelReadFromPipeTask = null;
        }

        public bool IsLocked => ClientHandleWhenLocked != null;

        public CameraSensorInformation SensorInfo { get; }

        public CameraFeatures CameraFeatures { get; }

        /// <summary>
        /// Throws CCDCameraException instead of returning a default when no lock is held.
        /// </summary>
        public int CameraHandleWhenLocked
        {
            get
            {
                if (!ClientHandleWhenLocked.HasValue)
                {
                    throw new CCDCameraException("Camera is not locked");
                }

                return ClientHandleWhenLocked.Value;
            }
        }

        /// <summary>
        /// Order matters: the handle is obtained first and then used to lock the camera interfaces.
        /// </summary>
        public async Task Lock()
        {
            if (ClientHandleWhenLocked.HasValue)
            {
                throw new CCDCameraAlreadyLockedException("Camera is already locked");
            }

            try
            {
                ClientHandleWhenLocked = await SpectroscopyClientSingleton.GetCCDClientHandle(ccdNumber.Number, ClientID).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception e)
            {
                // Wrapped in a plain Exception, so GetLockingExceptionOrThrow does not turn it
                // into a warning message and rethrows it.
                throw new Exception($"Cannot get Handle for CCD {ccdNumber.Number}: {e.Message}", e);
            }

            try
            {
                // A result of 0 means the service refused the lock because another client holds
                // the camera.
                if (await SpectroscopyClientSingleton.LockCameraInterfaces(ClientHandleWhenLocked.Value) == 0)
                {
                    throw new CCDCameraNotLockableException($"CCD {ccdNumber.Number} is already in use");
                }
            }
            catch
            {
                // Any failure after the handle was obtained releases the handle and clears the
                // field before rethrowing. A failed Lock therefore leaves IsLocked false, and a
                // later Lock can try again.
                await SpectroscopyClientSingleton.ReleaseCCDClientHandle(ClientHandleWhenLocked.Value).ConfigureAwait(continueOnCapturedContext: false);
                ClientHandleWhenLocked = null;
                throw;
            }

        }

        public async Task Unlock()
        {
            if (!ClientHandleWhenLocked.HasValue)
            {
                throw new CCDCameraNotLockedException($"CCD {ccdNumber.Number} is not locked");
            }

            // Only a result of 0 releases the handle and clears the lock. Any other result leaves
            // the client locked with the same handle and throws nothing.
            if (await SpectroscopyClientSingleton.UnlockCameraInterfaces(ClientHandleWhenLocked.Value).ConfigureAwait(continueOnCapturedContext: false) == 0)
            {
                await SpectroscopyClientSingleton.ReleaseCCDClientHandle(ClientHandleWhenLocked.Value).ConfigureAwait(continueOnCapturedContext: false);
                ClientHandleWhenLocked = null;
            }
        }

        private void ThrowExceptionWhenNotLockedOrAcquisitionRunning()
        {
            if (!ClientHandleWhenLocked.HasValue)
            {
                throw new CCDCameraException($"CCD {ccdNumber.Number} is not locked");
            }

            // A non-null token source marks an acquisition as running until StopAcquisition clears
            // it, even after the pipe reader has finished.
            if (CancelReadFromPipeTask != null)
            {
                throw new CCDCameraException($"Acquisition already running on CCD {ccdNumber.Number}");
            }
        }

        public async Task<IEnumerable<AcquisitionSettingProtocolElement>> StartAcquisition(string acquisitionSettingsString, SpectralDataAvailable onSpectralData)
        {
            ThrowExceptionWhenNotLockedOrAcquisitionRunning();
            // The settings text is encoded as ASCII, so characters outside ASCII reach the service
            // as '?'.
            Stream acquisitionSettingsStream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(acquisitionSettingsString));
            await SpectroscopyClientSingleton.SetAcquisitionSettings(ClientHandleWhenLocked.Value, acquisitionSettingsStream).ConfigureAwait(continueOnCapturedContext: false);

            // Created only after the settings were accepted, so a failure in
            // SetAcquisitionSettings leaves the client free to start again.
            CancelReadFromPipeTask = new CancellationTokenSource();

            try
            {
                var spectralDataPipeInfo = await SpectroscopyClientSingleton.StartAcquisitionSeries(ClientHandleWhenLocked.Value, true, null).ConfigureAwait(continueOnCapturedContext: false);

                ReadFromPipeTask = ReadSpectralDataFromPipe.ReadAllSpectralDataFromPipe(spectralDataPipeInfo, onSpectralData, CancelReadFromPipeTask.Token);

                // A reader task that is already complete right after it was created is treated as
                // a failed start and sent through the cleanup below.
                if (ReadFromPipeTask.IsCompleted)
                {
                    throw new Exception("Initiating reading Data from spectral camera failed.");
                }
            }
            catch
            {
                // Cleanup cancels the reader, aborts the series on the service and clears the
                // token source before rethrowing.
                CancelReadFromPipeTask.Cancel();
                await SpectroscopyClientSingleton.AbortAcquisitionSeries(ClientHandleWhenLocked.Value).ConfigureAwait(continueOnCapturedContext: false);
                CancelReadFromPipeTask = null;
                throw;
            }

            // Returns the service's record of the settings it applied to this series.
            return await SpectroscopyClientSingleton.GetLastAcquisitionSettings(ClientHandleWhenLocked.Value).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<IEnumerable<AcquisitionSettingProtocolElement>> StartAcquisition(SpectraAcquisitionSettings acquisitionSettings, SpectralDataAvailable onSpectralData)
        {
            var settingsString = acquisitionSettings.GetCurrentSettingsString();
            return await StartAcquisition(settingsString, onSpectralData).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Returns at once when no acquisition is running.
        /// </summary>
        public async Task StopAcquisition()
        {
            if (CancelReadFromPipeTask == null)
            {
                return;
            }
            try
            {
                // The series is aborted on the service first. If the abort throws, the cleanup
                // below still runs and the exception then propagates.
                await SpectroscopyClientSingleton.AbortAcquisitionSeries(ClientHandleWhenLocked.Value).ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                try
                {
                    // Cancelling and then awaiting waits for the reader task to end. A
                    // cancellation is expected and ignored, and any other reader failure is logged
                    // instead of thrown.
                    CancelReadFromPipeTask.Cancel();
                    await ReadFromPipeTask.ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    Logger.Instance.Log($"Caught Exception while stopping reading data from CCD Pipe: {e}", LogLevel.Error);
                }
                finally
                {
                    // Cleared in every case so that StartAcquisition is allowed again.
                    CancelReadFromPipeTask = null;
                }
            }
        }

        /// <summary>
        /// Awaiting this tells a caller when the pipe reader of the latest acquisition has ended.
        /// </summary>
        public Task ReadingSpectralDataTask => ReadFromPipeTask;

        public SpectraAcquisitionSettings GetSettingsForTask(CCDTask aTask)
        {
            // Builds settings for the task from the sensor's hardware number and camera brand.
            return new SpectraAcquisitionSettings(aTask, SensorInfo.ElvoTraCCDHardwareNumber, SensorInfo.CameraBrand);
        }

        /// <summary>
        /// Only a camera with hardware number 3 gets a background spectrum, and every other camera
        /// returns null without acquiring. It acquires spectraToAverage single spectra (100 by
        /// default) through the start-stop strategy, converts each ushort point to float, and
        /// combines the spectra with AccumulateSpectra with its flag set to true.
        /// </summary>
        public async Task<float[]> GetBackgroundSpectrum_WhenCCDisInGaAs_OrNull(CancellationToken cancelToken, int spectraToAverage = 100, IProgress<AcquisitionProgress> progress = null)
        {
            const int InGaAs_HardwareNumber = 3;

            if (SensorInfo.ElvoTraCCDHardwareNumber == InGaAs_HardwareNumber)
            {
                var settings = GetSettingsForTask(CCDTask.SingleSpectrum);
                var backgroundSpectra_UShort = await DataAcquisitionStrategy_StartStopDAQ_AcquireFirstElements.AcquireElements(this, settings, spectraToAverage, cancelToken, progress);
                var backgroundSpectra = backgroundSpectra_UShort.SpectralData.Data.Select(spectrum => spectrum.SpectralDataPoints.Select(val => (float)val));
                return SpectrumEvaluationFunctions.AccumulateSpectra(backgroundSpectra, true).ToArray();
            }

            return null;
        }
    }
}
