using System.Collections.Generic;


/// <summary>
/// CameraInformationClient.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class CameraInformationClient : System.ServiceModel.ClientBase<ElvoTra.CCDService.Contracts.ICameraInformation>, ElvoTra.CCDService.Contracts.ICameraInformation
{
    public CameraInformationClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress)
    {
    }

    /// <summary>
    /// Gets a description of the camera sensor.
    /// </summary>
    public ElvoTra.CCDService.Contracts.CameraSensorInformation GetSensorInformation()
    {
        return Channel.GetSensorInformation();
    }

    /// <summary>
    /// Gets some features of the camera.
    /// </summary>
    public ElvoTra.CCDService.Contracts.CameraFeatures GetCameraFeatures()
    {
        return Channel.GetCameraFeatures();
    }

    /// <summary>
    /// Gets the specifications of the acquisition settings protocol.
    /// </summary>
    public System.Collections.Generic.List<ElvoTra.CCDService.Contracts.AcquisitionSettingProtocolElement> GetAcquisitionSettingsProtocol()
    {
        return Channel.GetAcquisitionSettingsProtocol();
    }
}
