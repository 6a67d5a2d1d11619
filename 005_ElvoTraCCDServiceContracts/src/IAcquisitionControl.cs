using System.ServiceModel;

namespace ElvoTra.CCDService.Contracts {
    /// <summary>
    /// Explicit Name and Namespace fix the wire contract, so renaming the interface does not break
    /// clients.
    /// </summary>
    [ServiceContract(Name = "IAcquisitionControl", Namespace = "ElvoTra.CCDService.Contracts")]
    public interface IAcquisitionControl {

        /// <summary>
        /// Checks whether an acquisition series is currently in progress.
        /// </summary>
        /// <returns>True if an acquisition series is currently in progress.</returns>
        [OperationContract]
        bool IsAcquisitionActive();

        [OperationContract]
        [FaultContract(typeof(PreparationAcquisitionFailedException))]
        float PrepareAcquisitionSeries();


        /// <summary>
        /// Parameter names become message element names, so renaming RequestPipe or
        /// MaximumNumberOfAcquisitions breaks existing clients.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(StartAcquisitionFailedException))]
        SpectralDataPipeInfo StartAcquisitionSeries(bool RequestPipe, ulong? MaximumNumberOfAcquisitions);

        /// <summary>
        /// Aborts an acquisition series that is currently in progress.
        /// </summary>
        [OperationContract]
        void AbortAcquisitionSeries();
    }
}
