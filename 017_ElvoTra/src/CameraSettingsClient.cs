/// <summary>
/// CameraSettingsClient.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class CameraSettingsClient : System.ServiceModel.ClientBase<ElvoTra.CCDService.Contracts.ICameraSettings>, ElvoTra.CCDService.Contracts.ICameraSettings
{
    public CameraSettingsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress, System.Guid ClientId) : 
            base(binding, remoteAddress)
    {
        ChannelFactory.Endpoint.EndpointBehaviors.Add(new ElvoTra.InstrumentationService.Contracts.MutualExclusiveEndpointBehavior(ClientId));
    }

    /// <summary>
    /// This method may be used by a settings client to notify the service about a changed settings configuration.
    /// </summary>
    public void CameraSettingsConfigurationChanged()
    {
        Channel.CameraSettingsConfigurationChanged();
    }
}
