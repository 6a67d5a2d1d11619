/*
 * Holds a read-only record of one camera instance: the service name it is reached through, whether
 * its hardware was reported online, and the camera's name.
 */
using System.Collections.Immutable;
using ElvoTra.Base;
using ElvoTra.CCDService.Contracts;
using ElvoTra.InstrumentationService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    public class CCDCameraInstanceInfo
    {
        public readonly string ServiceName;
        public readonly bool HardwareOnline;
        public readonly string CameraName;

        public CCDCameraInstanceInfo(string serviceName, bool isOnline, string cameraName)
        {
            ServiceName = serviceName;
            HardwareOnline = isOnline;
            CameraName = cameraName;
        }
    }
}
