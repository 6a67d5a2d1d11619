/*
 * Declares WCF data access during an acquisition, generic over a value-type data point: clients
 * either request a pipe for streaming or fetch the latest spectrum, and both may fault with
 * AcquisitionNotActiveException.
 */
using System.ServiceModel;

namespace ElvoTra.CCDService.Contracts {
    [ServiceContract(Namespace = "ElvoTra.CCDService.Contracts", Name = "SpectralCCDDataProvider")]
    public interface ISpectralCCDDataProvider<DataPointType>  where DataPointType : struct {

        [OperationContract]
        [FaultContract(typeof(AcquisitionNotActiveException))]
        [FaultContract(typeof(PipeCreationOnServerFailedException))]
        SpectralDataPipeInfo RequestStreamPipe();

        [OperationContract]
        [FaultContract(typeof(AcquisitionNotActiveException))]
        SpectralCCDData<DataPointType> GetLatestSpectralData();
    }
}
