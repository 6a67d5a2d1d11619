using System;
using System.Collections.Generic;
using System.IO;


/// <summary>
/// AcquisitionSettingsClient.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class AcquisitionSettingsClient : System.ServiceModel.ClientBase<ElvoTra.CCDService.Contracts.IAcquisitionSettings>, ElvoTra.CCDService.Contracts.IAcquisitionSettings
{
    public AcquisitionSettingsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress, System.Guid ClientId) : 
            base(binding, remoteAddress)
    {
        ChannelFactory.Endpoint.EndpointBehaviors.Add(new ElvoTra.InstrumentationService.Contracts.MutualExclusiveEndpointBehavior(ClientId));
    }

    /// <summary>
    /// Set a value of an acquisition settings protocol.
    /// </summary>
    public void SetSingleAcquisitionSetting(string aSetting, string aValue)
    {
        Channel.SetSingleAcquisitionSetting(aSetting, aValue);
    }

    /// <summary>
    /// Set the acquisition settings.
    /// </summary>
    public void SetAcquisitionSettings(System.IO.Stream SettingsStream)
    {
        Channel.SetAcquisitionSettings(SettingsStream);
    }

    /// <summary>
    /// Requests the value of an acquisition settings protocol.
    /// </summary>
    public ElvoTra.CCDService.Contracts.AcquisitionSettingInfo GetSingleAcquisitionSetting(string aSetting)
    {
        return Channel.GetSingleAcquisitionSetting(aSetting);
    }

    /// <summary>
    /// Requests the acquisition settings.
    /// </summary>
    public System.Collections.Generic.IEnumerable<ElvoTra.CCDService.Contracts.AcquisitionSettingInfo> GetAcquisitionSettings()
    {
        return Channel.GetAcquisitionSettings();
    }
}
