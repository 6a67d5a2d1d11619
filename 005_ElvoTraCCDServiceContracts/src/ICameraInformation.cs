/*
 * Declares WCF queries for camera data: sensor information and features, which may fault with
 * NoSensorInformationException, and the list of acquisition setting protocol elements.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace ElvoTra.CCDService.Contracts {
    [ServiceContract(Name = "ICameraInformation", Namespace = "ElvoTra.CCDService.Contracts")]
    public interface ICameraInformation {
        [OperationContract]
        [FaultContract(typeof(NoSensorInformationException))]
        CameraSensorInformation GetSensorInformation();

        [OperationContract]
        [FaultContract(typeof(NoSensorInformationException))]
        CameraFeatures GetCameraFeatures();

        [OperationContract]
        List<AcquisitionSettingProtocolElement> GetAcquisitionSettingsProtocol();
    }
}
