/*
 * WCF contract for a certified spectrum: checking whether one can be defined, defining it with a
 * spectral shift, laser wavelength and free text, and deleting it. It also returns pixel
 * wavelengths and wavelength polynomial parameters with the spectral shift left out.
 */
using System;
using System.ServiceModel;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrographService.Contracts
{
    [ServiceContract(Namespace = "ElvoTra.SpectrographService.Contracts")]
    public interface ICertifiedSpectrum
    {
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        bool IsCertifiedSpectrumPossible();


        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        void DefineCertifiedSpectrum(double aSpectralShift_nm, double aLaserWavelength, string additionalInfo);

        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        void DeleteCertification();
        
        /// <summary>
        /// Both getters can fault with SpectrographCalibrationException as well as a timeout.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(SpectrographCalibrationException))]
        double[] GetPixelWavelengths_WithoutSpectralShift();

        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(SpectrographCalibrationException))]
        double[] GetWavelengthPolynomialParameters_WithoutSpectralShift();

    }
}
