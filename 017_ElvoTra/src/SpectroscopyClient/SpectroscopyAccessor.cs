/*
 * Pairs a locked CCD client with a spectrograph accessor for one spectrograph number and releases
 * both on Dispose. Create locks the CCD first and unlocks it again if building the spectrograph
 * accessor fails, so a failed creation leaves no CCD lock behind. The progress variant shows a
 * warning and returns null when the error passes the locking check; otherwise the exception
 * propagates.
 */
using System;
using System.Threading.Tasks;
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient
{
    public class SpectroscopyAccessor : IDisposable
    {
        public readonly CCDClient CCDClient;
        public readonly SpectrographAccessor Spectrograph;

        public static SpectroscopyAccessor CreateWithProgressOrShowError(int aSpectrographNumberBased1)
        {
            return CreateWithProgressOrShowError(Guid.NewGuid(), aSpectrographNumberBased1);
        }
        public static SpectroscopyAccessor CreateWithProgressOrShowError(Guid aClientGUID, int aSpectrographNumberBased1)
        {
            try
            {
                return ProgressHelper.Show("Connecting to CCD and Spectrograph ...", async () =>
                {
                    return await Create(aClientGUID, aSpectrographNumberBased1);
                });
            }
            catch (Exception e)
            {
                // If both the CCD and the spectrograph checks throw, that exception leaves this
                // method and no warning is shown; the returned string is not used.
                GetLockingExceptionOrThrow(e);
                DialogHelper.ShowWarning(e.Message);
                return null;
            }
        }

        public static string GetLockingExceptionOrThrow(Exception e)
        {
            try
            {
                // Any exception from the CCD check falls through to the spectrograph check, whose
                // own exception, if any, propagates to the caller.
                return CCDClient.GetLockingExceptionOrThrow(e);
            }
            catch
            {
                return SpectrographAccessor.GetLockingExceptionOrThrow(e);
            }
        }

        public static async Task<SpectroscopyAccessor> Create(Guid aClientGUID, int aSpectrographNumberBased1)
        {
            var aCCDClient = await CCDClient.GetClientAsync(new CCDNumber(aSpectrographNumberBased1), aClientGUID);
            await aCCDClient.Lock();

            try
            {
                return new SpectroscopyAccessor(await SpectrographAccessor.Create(aClientGUID, aSpectrographNumberBased1), aCCDClient);
            }
            catch
            {
                // The CCD was locked before the spectrograph accessor was attempted, so it is
                // unlocked here before the error is rethrown.
                await aCCDClient.Unlock();
                throw;
            }
        }

        private SpectroscopyAccessor(SpectrographAccessor aSpectrograph, CCDClient aCCDClient)
        {
            CCDClient = aCCDClient;
            Spectrograph = aSpectrograph;
        }

        public void Dispose()
        {
            try
            {
                // Unlock is waited on synchronously, and an already unlocked camera is ignored.
                // The finally disposes the spectrograph even if unlocking fails in another way.
                try { CCDClient?.Unlock().GetAwaiter().GetResult(); } catch (CCDCameraNotLockedException) { /*Ignore camera is already unlocked*/ }
            }
            finally
            {
                Spectrograph.Dispose();
            }
        }
    }
}
