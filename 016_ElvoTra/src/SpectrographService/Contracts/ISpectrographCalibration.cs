using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrographService.Contracts
{
    // The SerivceKnownType entries are needed for the serialization of the base type call CalibrationRelevantParameters
    // if not given here, a typical faliure is this kind of exception:
    // ElvoTra.SpectrgraphService.Contracts.CalibrationRelevantParameters_UHTS': signaled by the client as unknown.  Adding any types not known statically to the list of known types - for example, by using the KnownTypeAttribute attribute or by adding them to the list of known types passed to DataContractSerializer.  If you have already used the KnownTypeAttribute attribute, verify the Type.GetType(System.String) method returns the correct type for the type name in the data (if this data is a CLR type name).

    // On the server, assemblies referenced by the service itself are automatically considered. Other assemblies may be referenced from the application configuration file, if necessary.
    // Client assemblies may affect behavior of the client
    [ServiceKnownType(typeof(GratingGroovesPerMM_Invalid))]
    [ServiceKnownType(typeof(UHTSSpectrographPosition))]
    [ServiceKnownType(typeof(UHTSGrating))]
    [ServiceKnownType(typeof(ActonGrating))]
    [ServiceContract(Name = nameof(ISpectrographCalibration), Namespace = "ElvoTra.SpectrographService.Contracts")]
    public interface ISpectrographCalibration : IMoveSpectrograph, ISpectrographInfo
    {
        /// <summary>
        /// Returns the grating position that puts aWavelength on detector pixel aPixel for the
        /// given grating. Pixel is a double, so sub-pixel targets are allowed.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(SpectrographCalibrationException))]
        Task<GratingPosition> GetGratingPosition_ForWavelengthAtPixel(Wavelength aWavelength, Grating aGrating, double aPixel);

        /// <summary>
        /// The result is fractional, because the wavelength usually falls between two pixel
        /// centres.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(SpectrographCalibrationException))]
        Task<double> GetPixelOfWavelengthAtCurrentPosition(Wavelength aWavelength);

        /// <summary>
        /// Get the wavelengths of all pixel
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(SpectrographCalibrationException))]
        Task<List<Wavelength>> GetPixelWavelengthsAtCurrentPosition();

        /// <summary>
        /// This is the synchronous counterpart that returns raw doubles instead of Wavelength
        /// objects. Task-based and plain operations can share one WCF contract as separate
        /// operations.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(SpectrographCalibrationException))]
        double[] GetPixelWavelengthsAtCurrentPositionSync();

        /// <summary>
        /// Returns the coefficients of the pixel-to-wavelength polynomial for the position the
        /// grating is at now.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(SpectrographCalibrationException))]
        Task<double[]> GetWavelengthPolynomialParametersAtCurrentPosition();

        /// <summary>
        /// Works like GetPixelOfWavelengthAtCurrentPosition, but for a given position, so the
        /// grating does not need to move.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(SpectrographCalibrationException))]
        Task<double> GetPixelOfWavelengthForPosition(Wavelength aWavelength, GratingPosition aPosition);

        /// <summary>
        /// Get the wavelengths of all pixel 
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(SpectrographCalibrationException))]
        Task<List<Wavelength>> GetPixelWavelengthsForPosition(GratingPosition aPosition);

        /// <returns>may be null always null on non-UHTS Spectrographs</returns> 
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(SpectrographCalibrationException))]
        [ServiceKnownType(typeof(CalibrationRelevantParameters_UHTS))]
        [ServiceKnownType(typeof(UHTSRotationSteps))]
        [ServiceKnownType(typeof(UHTSDefaults))]
        [ServiceKnownType(typeof(UHTSGratingEEPROMData))]
        [ServiceKnownType(typeof(CalibrationRelevantParameters_FixedGrating))]
        [ServiceKnownType(typeof(CalibrationRelevantParameters_Acton))]
        Task<CalibrationRelevantParametersBase> GetCalibrationRelevantParameters(Grating aGrating);

        /// <summary>
        /// If a grating has Calibrated Flag set, this call replaces the grating calibration by the values in the calibration store
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(SpectrographCalibrationException))]
        Task UpdateGratingCalibrationsFromCalibrationStore();
    }
}
