/*
 * Defines a WCF service contract of read-only spectrograph queries: its description, installed
 * gratings, current grating position, identifier and certification state, with every operation
 * declaring a TimeoutException fault.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrographService.Contracts
{
    /// <summary>
    /// Registers these concrete types with the serializer so they can be sent where a base type
    /// such as Grating is declared.
    /// </summary>
    [ServiceKnownType(typeof(GratingGroovesPerMM_Invalid))]
    [ServiceKnownType(typeof(ActonGrating))]
    [ServiceKnownType(typeof(UHTSGrating))]
    [ServiceKnownType(typeof(UHTSSpectrographPosition))]
    [ServiceContract(Name = nameof(ISpectrographInfo), Namespace = "ElvoTra.SpectrographService.Contracts")]
    public interface ISpectrographInfo
    {
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        Task<SpectrographTypeDescription> GetSpectrographDescription();

        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        Task<IEnumerable<Grating>> GetInstalledGratings();

        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        Task<GratingPosition> GetCurrentPosition();

        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        Task<string> GetIdentifier();
        
        /// <summary>
        /// Unlike the other operations, these two return directly rather than as a Task.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        bool IsCertified(double aLaserWavelength);

        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        CertifiedSpectrumInformation GetCertificationInfo();
    }
}
