/*
 * Holds a fixed snapshot of one acquisition's state, its spectra counts and signal status,
 * together with the autofocus outcome and its optional warning. It is built from the sequencer's
 * acquisition info and the autofocus result, and is attached to each ParticleAndResult.
 */
using ElvoTra.COM.Sequencer.SingleSpectrum;

namespace ElvoTra.ParticleScout.Measurement
{
    public class MeasurementInfo
    {
        public MeasurementInfo(SpectraAcquisitionInfo aSpectraAcquisitionInfo, AutofocusResultWithMessage aAutofocusResultWithMessage)
        {
            LastState = aSpectraAcquisitionInfo.LastState;
            NumberOfSpectraAccepted = aSpectraAcquisitionInfo.NumberOfSpectraAccepted;
            NumberOfSpectraAcquired = aSpectraAcquisitionInfo.NumberOfSpectraAcquired;
            Status = aSpectraAcquisitionInfo.Status;
            FoundSignal = aSpectraAcquisitionInfo.FoundSignal;
            AutofocusResult = aAutofocusResultWithMessage.AutofocusResult;
            AutofocusWarningOrNull = aAutofocusResultWithMessage.MessageOrNull;
        }

        public string LastState { get; }
        public int NumberOfSpectraAccepted { get; }
        public int NumberOfSpectraAcquired { get; }
        public string Status { get; }
        public string FoundSignal { get; }

        public AutofocusResult AutofocusResult { get; }
        /// <summary>
        /// Null unless the autofocus step produced a message. MeasurementModel shows it as a
        /// warning when AutofocusResult is Warning.
        /// </summary>
        public string AutofocusWarningOrNull { get; }
    }
}
