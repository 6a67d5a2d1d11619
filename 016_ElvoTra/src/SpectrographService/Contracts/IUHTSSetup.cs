using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace ElvoTra.SpectrographService.Contracts
{
    /// <summary>
    /// The defaults, grating list, zero position and encoder data below all live in the
    /// spectrograph EEPROM and its motor setup.
    /// </summary>
    [ServiceContract(Name = nameof(IUHTSSetup), Namespace = "ElvoTra.SpectrographService.Contracts")]
    public interface IUHTSSetup : IMoveSpectrograph, ISpectrographInfo
    {
        /// <summary>
        /// Get default values for motor movement 
        /// </summary>
        /// <remarks>
        /// this pair is also used as attributes for each Grating entry in UHTS Grating Eeprom so often not needed seperately
        /// But in cases where the spectrometer is not installed and no known working grating is in arround. we need this to init our software 
        /// </remarks>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task<UHTSDefaults> GetUHTSDefaults();

        /// <summary>
        /// write Defaults for Motor Movements to eeprom
        /// 
        /// <seealso cref="GetUHTSDefaults"/>
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task WriteUHTSDefaults(UHTSDefaults newDefaults, bool eraseEEPROMBeforeWrite);


        /// <summary>
        /// Write Grating eeprom entries, which define positions of CCD and available grating types 
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task WriteGratingsList(List<UHTSGratingEEPROMData> newGratingsList);

        /// <summary>
        /// fetch the stored eeprom for the UHTS Spectro
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task<UHTSGratingEEPROMData[]> GetGratingEEPROMDatas(List<int> GratingMemoryIndices);

        /// <summary>
        /// Moves the turret by raw motor steps, without any conversion to wavelength.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task MoveTurretStepwise(int nrOfSteps);

        /// <summary>
        /// Stores the current turret position as the zero position.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task SetZeroPosition();

        /// <summary>
        /// Declares InvalidSpectrographPositionException rather than InvalidSpectrographException,
        /// unlike the other setup calls.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographPositionException))]
        Task MoveToZeroPosition();

        /// <summary>
        /// The _OrNULL suffix means the result may be null.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task<FindHomePositionStatus> FindHardwareHomePosition_OrNULL();

        /// <summary>
        /// Returns null when no TIM offsets are available.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task<UHTSTIMOffsets> GetTIMOffsets_OrNULL();


        /// <summary>
        /// get an encoder reading and store the value position in the encoder-to-UntArrest Position conversion table
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task<UHTSTIMOffsets> StoreCurrentTIMOffset_OrNULL();


        /// <summary>
        /// Reads on Request the EEPROM data, used to analyze the encoder, saves traffic and protects against EEPROM defect, as no every action triggers a read
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task<HarmonicDriveEncoderDiscProperties> GetRotationEncoderDiscProperties_OrNULL();

        /// <summary>
        /// Writes the same disc properties that GetRotationEncoderDiscProperties_OrNULL reads back.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task WriteRotationEncoderDiscProperties(HarmonicDriveEncoderDiscProperties discProperties);

        /// <summary>
        /// Start the encoder analysis
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task<UHTSEncoderDiscAnalysisResult> AnalyzeRotationEncoderDisc();

        /// <summary>
        /// This is a plain void operation, so a cancel can be sent while AnalyzeRotationEncoderDisc
        /// is still awaited.
        /// </summary>
        [OperationContract]
        void Cancel_AnalyzeRotationEncoderDisc();

        /// <summary>
        /// Declares no fault contracts, so any failure reaches the client as a generic fault.
        /// </summary>
        [OperationContract]
        Task<UHTSEncoderReading> GetCurrentRotationEncoderReading();
    }
}
