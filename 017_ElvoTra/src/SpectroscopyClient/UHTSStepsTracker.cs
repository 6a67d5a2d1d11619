/*
 * Wraps a calibration proxy and a setup proxy behind their interfaces and forwards each call to
 * one of them. After MoveGratingToPosition, MoveTurretStepwise, MoveToZeroPosition and
 * FindHardwareHomePosition_OrNULL, it rereads the stepper position and raises OnUHTSStepsChanged
 * with the signed step difference. LastKnownPosition is the baseline shared by all of these. It is
 * read through calibrationImpl, even though the ISpectrographInfo methods here forward to
 * setupImpl. Methods that use setupImpl check it for null on each call; calibration methods
 * forward without a check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    public sealed class UHTSStepsTracker : ISpectrographCalibration, IUHTSSetup, IDisposable
    {
        /// <summary>
        /// Receives the new stepper position minus the previous baseline, so the value is negative
        /// when the count decreased.
        /// </summary>
        public event Action<int> OnUHTSStepsChanged;

        private readonly ISpectrographCalibration calibrationImpl;
        private readonly IUHTSSetup setupImpl;

        public UHTSStepsTracker(
        ISpectrographCalibration calibrationImpl,
        IUHTSSetup setupImpl)
        {
            this.calibrationImpl = calibrationImpl;
            this.setupImpl = setupImpl;

            // Not awaited: the constructor returns before the first read finishes.
            // LastKnownPosition is 0 until then, so that first read reports the whole current
            // position as steps moved (a position of 850 reports 850) to any handler already
            // attached.
            UpdateLastKnownPosition();
        }

        public void Dispose()
        {
            // Close ends the channel gracefully and Abort tears it down if Close throws; here only
            // a CommunicationException leads to Abort, and other exceptions from Close propagate
            // out of Dispose.
            try
            {
                (this.calibrationImpl as System.ServiceModel.ICommunicationObject)?.Close();
            }
            catch (System.ServiceModel.CommunicationException)
            {
                (this.calibrationImpl as System.ServiceModel.ICommunicationObject)?.Abort();
            }

            // For the setup proxy, any exception from Close leads to Abort.
            try
            {
                (this.setupImpl as System.ServiceModel.ICommunicationObject)?.Close();
            }
            catch
            {
                (this.setupImpl as System.ServiceModel.ICommunicationObject)?.Abort();
            }
        }

        /// <summary>
        /// Throws InvalidCastException if calibrationImpl is not an ISpectrographInfo or the
        /// position is not a UHTSSpectrographPosition. Example: with a baseline of 1200 and the
        /// stepper now at 950, stepsMoved is -250, the baseline becomes 950 and handlers receive
        /// -250.
        /// </summary>
        private async Task UpdateLastKnownPosition()
        {
            var currentPos = await ((ISpectrographInfo)calibrationImpl).GetCurrentPosition();
            var stepperMotorPosition = ((UHTSSpectrographPosition)currentPos.SpectrographPosition).StepperPosition;
            var stepsMoved = stepperMotorPosition - LastKnownPosition;
            LastKnownPosition = stepperMotorPosition;
            // Raised after the baseline is updated, so a handler that reads LastKnownPosition sees
            // the new value.
            if (OnUHTSStepsChanged != null)
            {
                OnUHTSStepsChanged(stepsMoved);
            }
        }

        /// <summary>
        /// Set only by UpdateLastKnownPosition and SetZeroPosition.
        /// </summary>
        public int LastKnownPosition { get; private set; }

        #region ISpectrographCalibration
        public async Task<GratingPosition> MoveGratingToPosition(GratingNr aGratingNr, Wavelength aCenterWavelength)
        {
            // Forwarded through IMoveSpectrograph; the returned position reaches the caller only
            // after the step report has been raised.
            var pos = await ((IMoveSpectrograph)calibrationImpl).MoveGratingToPosition(aGratingNr, aCenterWavelength);
            await UpdateLastKnownPosition();
            return pos;
        }

        /// <summary>
        /// No position refresh or step report follows this call.
        /// </summary>
        public Task SetStartupPosition(GratingNr aStartupGrating, Wavelength aStartupWavelength)
        {
            return ((IMoveSpectrograph)calibrationImpl).SetStartupPosition(aStartupGrating, aStartupWavelength);
        }
        #endregion

        #region UHTSSetup Methods
        /// <summary>
        /// The check runs on each call, not in the constructor, so a tracker built with a null
        /// setupImpl can still serve the calibration methods.
        /// </summary>
        private void ThrowWhenUHTSSetupImplementationIsNull()
        {
            if (setupImpl == null)
            {
                throw new ArgumentNullException(nameof(setupImpl));
            }
        }

        public Task<UHTSDefaults> GetUHTSDefaults()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return setupImpl.GetUHTSDefaults();
        }
        public Task WriteUHTSDefaults(UHTSDefaults newDefaults, bool eraseEEPROMBeforeWrite)
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return setupImpl.WriteUHTSDefaults(newDefaults, eraseEEPROMBeforeWrite);
        }
        public Task WriteGratingsList(List<UHTSGratingEEPROMData> newGratingsList)
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return setupImpl.WriteGratingsList(newGratingsList);
        }
        public Task<UHTSGratingEEPROMData[]> GetGratingEEPROMDatas(List<Int32> GratingMemoryIndices)
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return setupImpl.GetGratingEEPROMDatas(GratingMemoryIndices);
        }
        public async Task MoveTurretStepwise(int nrOfSteps)
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            await setupImpl.MoveTurretStepwise(nrOfSteps);
            // The reported difference is read back from the device, not taken from nrOfSteps.
            await UpdateLastKnownPosition();
        }
        /// <summary>
        /// Redefines zero without moving, so no step report follows; the baseline is read again so
        /// later reports are measured against the new count.
        /// </summary>
        public async Task SetZeroPosition()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            await setupImpl.SetZeroPosition();
            // Read through calibrationImpl with the same casts as UpdateLastKnownPosition, so the
            // same InvalidCastException cases apply.
            var currentPos = await ((ISpectrographInfo)calibrationImpl).GetCurrentPosition();
            LastKnownPosition = ((UHTSSpectrographPosition)currentPos.SpectrographPosition).StepperPosition;
        }
        public async Task MoveToZeroPosition()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            await setupImpl.MoveToZeroPosition();
            await UpdateLastKnownPosition();
        }
        public async Task<FindHomePositionStatus> FindHardwareHomePosition_OrNULL()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            var status = await setupImpl.FindHardwareHomePosition_OrNULL();
            // The position is reread and reported whatever status the search returned, including
            // null.
            await UpdateLastKnownPosition();
            return status;
        }
        public Task<UHTSTIMOffsets> GetTIMOffsets_OrNULL()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return setupImpl.GetTIMOffsets_OrNULL();
        }
        public Task<UHTSTIMOffsets> StoreCurrentTIMOffset_OrNULL()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return setupImpl.StoreCurrentTIMOffset_OrNULL();
        }
        public Task<HarmonicDriveEncoderDiscProperties> GetRotationEncoderDiscProperties_OrNULL()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return setupImpl.GetRotationEncoderDiscProperties_OrNULL();
        }
        public Task WriteRotationEncoderDiscProperties(HarmonicDriveEncoderDiscProperties discProperties)
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return setupImpl.WriteRotationEncoderDiscProperties(discProperties);
        }
        public Task<UHTSEncoderDiscAnalysisResult> AnalyzeRotationEncoderDisc()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return setupImpl.AnalyzeRotationEncoderDisc();
        }
        public void Cancel_AnalyzeRotationEncoderDisc()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            setupImpl.Cancel_AnalyzeRotationEncoderDisc();
        }
        public Task<UHTSEncoderReading> GetCurrentRotationEncoderReading()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return setupImpl.GetCurrentRotationEncoderReading();
        }
        #endregion

        #region ISpectrographInfo Methods
        /// <summary>
        /// These info methods cast setupImpl to ISpectrographInfo, so they need the null check too.
        /// </summary>
        public Task<SpectrographTypeDescription> GetSpectrographDescription()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return ((ISpectrographInfo)setupImpl).GetSpectrographDescription();
        }
        public Task<IEnumerable<Grating>> GetInstalledGratings()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return ((ISpectrographInfo)setupImpl).GetInstalledGratings();
        }
        public Task<GratingPosition> GetCurrentPosition()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            // Goes to setupImpl, while the step baseline is read through calibrationImpl's
            // GetCurrentPosition.
            return ((ISpectrographInfo)setupImpl).GetCurrentPosition();
        }
        public Task<string> GetIdentifier()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return ((ISpectrographInfo)setupImpl).GetIdentifier();
        }
        public bool IsCertified(double aLaserWavelength)
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return ((ISpectrographInfo)setupImpl).IsCertified(aLaserWavelength);
        }
        public CertifiedSpectrumInformation GetCertificationInfo()
        {
            ThrowWhenUHTSSetupImplementationIsNull();
            return ((ISpectrographInfo)setupImpl).GetCertificationInfo();
        }
        #endregion

        #region ISpectrographCalibration Methods
        /// <summary>
        /// Calibration queries forward to calibrationImpl unchanged and never touch the step
        /// baseline.
        /// </summary>
        public Task<GratingPosition> GetGratingPosition_ForWavelengthAtPixel(Wavelength aWavelength, Grating aGrating, double aPixel)
        {
            return calibrationImpl.GetGratingPosition_ForWavelengthAtPixel(aWavelength, aGrating, aPixel);
        }
        public Task<double> GetPixelOfWavelengthAtCurrentPosition(Wavelength aWavelength)
        {
            return calibrationImpl.GetPixelOfWavelengthAtCurrentPosition(aWavelength);
        }
        public Task<List<Wavelength>> GetPixelWavelengthsAtCurrentPosition()
        {
            return calibrationImpl.GetPixelWavelengthsAtCurrentPosition();
        }
        public double[] GetPixelWavelengthsAtCurrentPositionSync()
        {
            return calibrationImpl.GetPixelWavelengthsAtCurrentPositionSync();
        }
        public Task<double[]> GetWavelengthPolynomialParametersAtCurrentPosition()
        {
            return calibrationImpl.GetWavelengthPolynomialParametersAtCurrentPosition();
        }
        public Task<double> GetPixelOfWavelengthForPosition(Wavelength aWavelength, GratingPosition aPosition)
        {
            return calibrationImpl.GetPixelOfWavelengthForPosition(aWavelength, aPosition);
        }
        public Task<List<Wavelength>> GetPixelWavelengthsForPosition(GratingPosition aPosition)
        {
            return calibrationImpl.GetPixelWavelengthsForPosition(aPosition);
        }
        public Task<CalibrationRelevantParametersBase> GetCalibrationRelevantParameters(Grating aGrating)
        {
            return calibrationImpl.GetCalibrationRelevantParameters(aGrating);
        }
        public Task UpdateGratingCalibrationsFromCalibrationStore()
        {
            return calibrationImpl.UpdateGratingCalibrationsFromCalibrationStore();
        }
        #endregion
    }
}
