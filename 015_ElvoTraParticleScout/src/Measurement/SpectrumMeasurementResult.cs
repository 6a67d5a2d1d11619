/*
 * Immutable result of one spectrum acquisition: where it was measured (with Z read after
 * focusing), the spectrum text with its acquisition info, and the focus outcome.
 */
using ElvoTra.COM.Sequencer.SingleSpectrum;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Measurement {
	public struct SpectrumMeasurementResult {
		public SpectrumMeasurementResult(RealPositionMicrons aPosition, SpectraAsStringWithAcquisitionInfo spectrum, AutofocusResultWithMessage aAutofocusResult) {
			this.Position = aPosition;
			this.Spectrum = spectrum;
			this.AutofocusResult = aAutofocusResult;
			// Computed once here: true only when the spectrum text is non-null.
			IsSpectrumAvailable = spectrum.SpectraOrNull != null;
		}

		public bool IsSpectrumAvailable { get; }
		public RealPositionMicrons Position { get; }
		public SpectraAsStringWithAcquisitionInfo Spectrum { get; }
		public AutofocusResultWithMessage AutofocusResult { get; }
	}
}
