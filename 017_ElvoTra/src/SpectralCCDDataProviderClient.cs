/// <summary>
/// SpectralCCDDataProviderClient.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class SpectralCCDDataProviderClient : System.ServiceModel.ClientBase<ElvoTra.CCDService.Contracts.ISpectralCCDDataProvider<ushort>>, ElvoTra.CCDService.Contracts.ISpectralCCDDataProvider<ushort>
{
    public SpectralCCDDataProviderClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress)
    {
        ChannelFactory.Endpoint.Binding = ElvoTra.Base.WCF.WCFBindingsHelper.WithLargeBufferSizes(binding, 10485760, 10485760L);
    }

    /// <summary>
    /// Requests a stream pipe for the spectral data.
    /// </summary>
    public ElvoTra.CCDService.Contracts.SpectralDataPipeInfo RequestStreamPipe()
    {
        return Channel.RequestStreamPipe();
    }

    /// <summary>
    /// Gets the latest spectral data.
    /// </summary>
    public ElvoTra.CCDService.Contracts.SpectralCCDData<ushort> GetLatestSpectralData()
    {
        return Channel.GetLatestSpectralData();
    }
}
