/*
 * Declares one parameterless WCF operation through which clients report that the camera settings
 * configuration has changed.
 */
using System.ServiceModel;

namespace ElvoTra.CCDService.Contracts {
    [ServiceContract(Namespace = "ElvoTra.CCDService.Contracts", Name = "ICameraSettings")]
    public interface ICameraSettings {
        [OperationContract]
        void CameraSettingsConfigurationChanged();
    }
}
