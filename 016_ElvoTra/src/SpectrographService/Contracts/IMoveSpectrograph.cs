/*
 * Grating enums and the WCF contract for moving the grating to a center wavelength and setting the
 * startup grating and wavelength.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrographService.Contracts
{
    public enum GratingType
    {
        invalid = -1,
        Grating = 0
    }

    /// <summary>
    /// CurrentGrating is -1 and invalid is 0, so One through Nine carry the values 1 to 9 and each
    /// numeric value equals its grating number.
    /// </summary>
    public enum GratingNr
    {
        CurrentGrating = -1,
        invalid,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eigth,
        Nine,
    }

    [ServiceContract(Namespace = "ElvoTra.SpectrographService.Contracts")]
    public interface IMoveSpectrograph
    {
        /// <summary>
        /// The ServiceKnownType entries let WCF serialize the listed derived grating and position
        /// types inside the returned GratingPosition.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(MoveToPositionNotPossibleException))]
        [ServiceKnownType(typeof(GratingGroovesPerMM_Invalid))]
        [ServiceKnownType(typeof(UHTSGrating))]
        [ServiceKnownType(typeof(ActonGrating))]
        [ServiceKnownType(typeof(UHTSSpectrographPosition))]
        Task<GratingPosition> MoveGratingToPosition(GratingNr aGratingNr, Wavelength aCenterWavelength);

        [OperationContract]
        [FaultContract(typeof(TimeoutException))]
        [FaultContract(typeof(InvalidSpectrographException))]
        Task SetStartupPosition(GratingNr aStartupGrating, Wavelength aStartupWavelength);
    }
}
