using System;


/// <summary>
/// AcquisitionControlClient.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class AcquisitionControlClient : System.ServiceModel.ClientBase<ElvoTra.CCDService.Contracts.IAcquisitionControl>, ElvoTra.CCDService.Contracts.IAcquisitionControl
{
    public AcquisitionControlClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress, System.Guid ClientId) : 
            base(binding, remoteAddress)
    {
        ChannelFactory.Endpoint.EndpointBehaviors.Add(new ElvoTra.InstrumentationService.Contracts.MutualExclusiveEndpointBehavior(ClientId));
    }

    /// <summary>
    /// Indicates whether the acquisition is active.
    /// </summary>
    public bool IsAcquisitionActive()
    {
        return Channel.IsAcquisitionActive();
    }

    /// <summary>
    /// Prepares an acquisition series.
    /// </summary>
    public float PrepareAcquisitionSeries()
    {
        return Channel.PrepareAcquisitionSeries();
    }

    /// <summary>
    /// Starts a measurement series.
    /// </summary>
    /// <param name="RequestPipe">Requests the start of the pipe</param>
    /// <param name="MaximumNumberOfAcquisitions">Specifies the maximal number of measurements to start. Null if unlimited.</param>
    /// <returns>A new stream pipe for this acquisition series.</returns>
    public ElvoTra.CCDService.Contracts.SpectralDataPipeInfo StartAcquisitionSeries(bool RequestPipe, Nullable<ulong> MaximumNumberOfAcquisitions)
    {
        return Channel.StartAcquisitionSeries(RequestPipe, MaximumNumberOfAcquisitions);
    }

    /// <summary>
    /// Aborts the active acquisition series.
    /// </summary>
    public void AbortAcquisitionSeries()
    {
        Channel.AbortAcquisitionSeries();
    }
}
