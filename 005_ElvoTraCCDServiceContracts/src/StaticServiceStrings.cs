/*
 * Collects fixed strings for the CCD service: a description, names for three camera service
 * instances, and labels for vendor, serial number, temperature, temperature state and sensor size.
 * Being const, they are compiled into each caller.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.CCDService.Contracts {

    [ExcludeFromCodeCoverage]
    public static class StaticServiceStrings {
        public const string CCDServiceClassDescription = "CCD Cameras";
        public const string CCD1ServiceName = "SpectralCamera1";
        public const string CCD2ServiceName = "SpectralCamera2";
        public const string CCD3ServiceName = "SpectralCamera3";

        public const string CameraVendor = "Vendor";
        public const string CameraSerialNumber = "Serial Number";
        public const string CameraTemperatureDegreesString = "Camera Temperature [°C]";
        public const string CameraTemperatureState = "Camera Temperature State";
        public const string CameraSensorSizePixels = "Sensor Size [Pixel]";
    }

}
