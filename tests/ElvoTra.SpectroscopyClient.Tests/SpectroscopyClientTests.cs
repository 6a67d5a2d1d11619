using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ElvoTra.SpectroscopyClient.Tests
{
    public class SpectroscopyClientTests
    {
        /// <summary>
        /// No instrumentation service runs here: the search ends within its time and finds no
        /// camera and no spectrograph, and a camera client can't be had.
        /// </summary>
        [Fact]
        public async Task Without_a_service_the_client_finds_no_camera_or_spectrograph_and_stops()
        {
            var started = DateTime.Now;
            await SpectroscopyClientSingleton.FindSpectroscopyServiceInstances(2);
            Assert.Empty(await SpectroscopyClientSingleton.GetAvailableCCDNumbers());
            Assert.Empty(await SpectroscopyClientSingleton.GetAvailableSpectrographNumbers());
            Assert.False(await SpectroscopyClientSingleton.IsSpectrographServiceInstanceAvailable(1));
            await Assert.ThrowsAsync<CCDCameraNotAvailableException>(() => CCDClient.GetClientAsync(new CCDNumber(1), Guid.NewGuid()));
            Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(30));

            await SpectroscopyClientSingleton.Cleanup();
            await Assert.ThrowsAsync<ClientSingletonCleanedUpException>(() => SpectroscopyClientSingleton.GetAvailableCCDNumbers());
        }
    }
}
