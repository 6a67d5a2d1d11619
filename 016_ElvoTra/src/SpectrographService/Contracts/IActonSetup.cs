/*
 * WCF contract that extends ISpectrographInfo with Acton setup operations: restarting the
 * spectrograph and writing two integer adjustment values for a chosen grating. Each operation
 * declares its faults.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace ElvoTra.SpectrographService.Contracts
{
    [ServiceContract(Namespace = "ElvoTra.SpectrographService.Contracts")]
    public interface IActonSetup : ISpectrographInfo
    {
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task RestartSpectrograph();

        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        [FaultContract(typeof(WritingActonGratingValuesFailedException))]
        Task WriteGratingValues(GratingNr gratingNumber, int aOffsetValue, int aGAdjustValue);

    }
}
