/*
 * Drives the hardware for a series of single-spectrum measurements. The calls go in this order:
 * Lock (which stores the settings), PrepareMeasurement, AcquireSpectrumOnPosition once per
 * position, FinishMeasurement, then Unlock. The methods that read the settings throw if Lock has
 * not succeeded. Each acquisition moves in XY, turns on the Raman state or laser, focuses
 * according to the Z mode, measures, and switches the laser off when a shutter is available.
 * FinishMeasurement returns Z to its value at preparation and switches to the video state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.MCA.MicroscopeState;
using ElvoTra.COM.MCA.Laser;
using ElvoTra.COM.Positioner;
using ElvoTra.COM.Sequencer;
using ElvoTra.COM.Sequencer.Autofocus;
using ElvoTra.COM.Sequencer.SingleSpectrum;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Measurement {
	public class SpectrumMeasurement {
		private readonly SpectrumMeasurementDependencies dependencies;

		public SpectrumMeasurement(SpectrumMeasurementDependencies aDependencies) {
			this.dependencies = aDependencies;
		}

		private IGlobalPositionXYMover positioner { get => dependencies.Positioner; }
		private IZStepper zStepper { get => dependencies.ZStepper; }
		private ISpectralAutofocus autoFocus {
			get => dependencies.AutoFocus; 
		}
		private IManualTrueSurface ManualTrueSurface { get => dependencies.ManualTrueSurface; }
		private ISingleSpectrumSequencer spectrumSequencer { get => dependencies.SpectrumSequencer; }
		private IMicroscopeStateControl microscopeStateSetter { get => dependencies.MicroscopeStateSetter; }
		private ILaserControl laserControl { get => dependencies.LaserControl; }

		#region lock & unlock

		/// <summary>
		/// Entries of (lock, unlock, name) in lock order, as locked by Lock. They are kept so that
		/// Unlock releases exactly that set, which includes TrueSurface only when it was locked.
		/// </summary>
		private List<(Func<bool>, Action, string)> lockList;
		private SpectrumMeasurementSettings measurementSettings;

		#endregion lock & unlock

		/// <summary>
		/// Only the user-defined Z mode is checked; in every other mode the settings pass. A fixed
		/// Z outside the stepper limits throws with a message meant for the user.
		/// </summary>
		public void VerifyParameterValid(SpectrumMeasurementSettings settings) {
			if (settings.MeasurementMode == ZMeasurementMode.UserDefinedZPosition) {
				if (!zStepper.GetLimits().IsInRange(settings.FixZPosition)) {
					throw new SpectrumMeasurementException("\"Fix Z Position\" is out of the software controllable z-range.");
				}
			}
		}

		/// <summary>
		/// Z at preparation time; FinishMeasurement moves back to it.
		/// </summary>
		private double initialZPosition;
		/// <summary>
		/// True until the first acquisition of a run has set the Raman state.
		/// </summary>
		private bool firstMeasurement = true;

		/// <summary>
		/// Z is read before any move so it can be restored later. TrueSurface takes precedence over
		/// the Z mode: with it on, the fixed Z move is skipped even in user-defined mode.
		/// </summary>
		public async Task PrepareMeasurement(CancellationToken ct) {
			firstMeasurement = true;
			initialZPosition = zStepper.GetCurrentZPosition();
			if (measurementSettings == null) {
				throw new Exception("measurementSettings is null, not locked?");
			}
			if (!measurementSettings.ZMeasurementModeTrueSurface) {
				if (measurementSettings.MeasurementMode == ZMeasurementMode.UserDefinedZPosition) {
					await zStepper.MoveTo(measurementSettings.FixZPosition, ct);
				}
			}
		}

		/// <summary>
		/// Z is read after the spectrum, so the returned position holds the Z that autofocus or
		/// TrueSurface actually set.
		/// </summary>
		public async Task<SpectrumMeasurementResult> AcquireSpectrumOnPosition(RealPositionMicrons position, IProgress<string> progress, CancellationToken ct) {
			progress.Report("Move to XY-Position " + $"{position.X:F1}, {position.Y:F1}");
			await positioner.MoveTo(position.X, position.Y, ct);

			await setRamanStateAndLaserOn(progress);
			AutofocusResultWithMessage autofocusResult = await performAutoFocusIfNeeded(progress, ct);

			try {
				progress.Report("Acquire Spectrum");
				SpectraAsStringWithAcquisitionInfo result = await spectrumSequencer.MeasureSingleSpectrumGetResult(ct);
				double zPos = zStepper.GetCurrentZPosition();
				return new SpectrumMeasurementResult(new RealPositionMicrons(position.X, position.Y, zPos), result, autofocusResult);
			} finally {
				// The laser is switched off only when a shutter is available, matching the
				// condition under which setRamanStateAndLaserOn switches it on.
				if (laserControl.IsShutterAvailable()) {
					progress.Report("Switch Laser Off");
					laserControl.SwitchSelectedOff();
				}
			}
		}

		/// <summary>
		/// TrueSurface mode calls GotoSurface; its manual-surface exception becomes a Warning
		/// carrying the message, while other exceptions propagate. Autofocus mode maps a
		/// FinishedWithError status to Warning and anything else to Finished, together with the
		/// sequencer's failure message. Any other mode returns NoAutofocusUsed.
		/// </summary>
		private async Task<AutofocusResultWithMessage> performAutoFocusIfNeeded(IProgress<string> progress, CancellationToken ct) {
			if (measurementSettings == null) {
				throw new Exception("measurementSettings is null, not locked?");
			}
			if (measurementSettings.ZMeasurementModeTrueSurface) {
				progress.Report("Perform Manual TrueSurface");
				try {
					await ManualTrueSurface.GotoSurface(ct);
					return new AutofocusResultWithMessage(AutofocusResult.Finished, null);
				} catch (ElvoTraControlTrueSurfaceManualException e) {
					return new AutofocusResultWithMessage(AutofocusResult.Warning, e.Message);
				}
			} else {
				if (measurementSettings.MeasurementMode == ZMeasurementMode.Autofocus) {
					progress.Report("Perform AutoFocus");
					SequencerExecutionResult result = await autoFocus.PerformAutofocus(ct);
					result.ThrowIfFailed(true);
					return new AutofocusResultWithMessage(sequencerFinishedStatusToAutofocusResult(result), result.FailedMessageOrNull);
				}
				return new AutofocusResultWithMessage(AutofocusResult.NoAutofocusUsed, null);
			}
		}

		private static AutofocusResult sequencerFinishedStatusToAutofocusResult(SequencerExecutionResult sequencerExecutionResult) {
			return sequencerExecutionResult.FinishedStatus == SequencerFinishedStatus.FinishedWithError ? AutofocusResult.Warning : AutofocusResult.Finished;
		}

		/// <summary>
		/// The first acquisition of a run sets the Raman state. Later acquisitions only switch the
		/// laser back on when a shutter exists, because the previous acquisition switched it off.
		/// </summary>
		private async Task setRamanStateAndLaserOn(IProgress<string> progress) {
			if (firstMeasurement) {
				firstMeasurement = false;
				progress.Report("Set Raman State");
				await microscopeStateSetter.SetRamanState();
			} else
			if (laserControl.IsShutterAvailable()) {
				progress.Report("Switch Laser On");
				laserControl.SwitchSelectedOn();
			}
		}

		/// <summary>
		/// In TrueSurface, Autofocus or user-defined mode, Z goes back to its initial value if that
		/// value is within the limits; otherwise the problem is only logged and Z stays where it
		/// is. The video state is set in every case.
		/// </summary>
		public async Task FinishMeasurement(CancellationToken ct) {
			if (measurementSettings == null) {
				throw new Exception("measurementSettings is null, not locked?");
			}
			if (measurementSettings.ZMeasurementModeTrueSurface ||
				measurementSettings.MeasurementMode == ZMeasurementMode.Autofocus ||
				measurementSettings.MeasurementMode == ZMeasurementMode.UserDefinedZPosition) {
				if (zStepper.GetLimits().IsInRange(initialZPosition)) {
					// bring back Z-position before continuing
					await zStepper.MoveTo(initialZPosition, ct);
				} else {
					Logger.LogWithCall($"Unable to move back to initial zPosition: {initialZPosition:F2}. Position is out of Range.");
				}
			}
			await microscopeStateSetter.SetVideoState();
		}

		/// <summary>
		/// Locks the components that the measurement drives, in order, and keeps the settings for
		/// the measurement; TrueSurface is locked only where it is used. A component that can't be
		/// locked releases the others and throws with its name.
		/// </summary>
		public void Lock(SpectrumMeasurementSettings aSettings) {
			var list = new List<(Func<bool>, Action, string)> {
				(positioner.Lock, positioner.Unlock, "Sample Positioner"),
				(zStepper.Lock, zStepper.Unlock, "Z Stepper"),
				(spectrumSequencer.Lock, spectrumSequencer.Unlock, "Single Spectrum Sequencer"),
				(microscopeStateSetter.Lock, microscopeStateSetter.Unlock, "Microscope State"),
				(laserControl.Lock, laserControl.Unlock, "Laser"),
			};
			if (aSettings.ZMeasurementModeTrueSurface) {
				list.Add((ManualTrueSurface.Lock, ManualTrueSurface.Unlock, "Manual TrueSurface"));
			}
			// lockList and the settings are stored only after all locks succeed, so a failed Lock
			// leaves the earlier state of the object unchanged.
			var (locked, componentName) = lockAllInList(list);
			if (!locked) {
				throw new SpectrumMeasurementException("Could not lock " + componentName);
			}
			lockList = list;
			measurementSettings = aSettings;
		}

		/// <summary>
		/// Calling this without a successful Lock, or twice in a row, throws.
		/// </summary>
		public void Unlock() {
			if (lockList == null) {
				throw new Exception("lockList is null");
			}
			unLockAll(lockList);
			lockList = null;
		}

		#region lock & unLock helpers

		/// <summary>
		/// Example: with 5 entries, if the third lock returns false, GetRange(0,2) releases Z
		/// Stepper and then Sample Positioner, and the method returns (false, "Single Spectrum
		/// Sequencer"). If a lock call throws instead, the same release happens and a
		/// SpectrumMeasurementException naming the component is thrown. Success returns (true,
		/// null).
		/// </summary>
		private static (bool, string) lockAllInList(List<(Func<bool>, Action, string)> list) {
			for (int i = 0; i < list.Count; i++) {
				bool lockResult = false;
				Exception ex = null;
				try {
					lockResult = list[i].Item1();
				} catch (Exception e) {
					ex = e;
				}
				if (!lockResult) {
					unLockAll(list.GetRange(0, i));
					if (ex != null) {
						throw new SpectrumMeasurementException("Lock Exception, component name: " + list[i].Item3 + "\n" + ex.Message, ex);
					}
					return (false, list[i].Item3);
				}
			}
			return (true, null);
		}

		private static void unLockAll(List<(Func<bool>, Action, string)> list) {
			// Releases in reverse lock order.
			for (int i = list.Count - 1; i >= 0; i--) {
				list[i].Item2();
			}
		}

		#endregion lock & unLock helpers
	}

	/// <summary>
	/// Pairs a focus outcome with an optional message. The message is null when focusing finished
	/// or was not used; for TrueSurface warnings it holds the exception text, and in autofocus mode
	/// the sequencer's failure message.
	/// </summary>
	public class AutofocusResultWithMessage {
		public AutofocusResultWithMessage(AutofocusResult aAutofocusResult, string aMessageOrNull) {
			this.AutofocusResult = aAutofocusResult;
			this.MessageOrNull = aMessageOrNull;
		}

		public AutofocusResult AutofocusResult { get; }
		public string MessageOrNull { get; }
	}
}
