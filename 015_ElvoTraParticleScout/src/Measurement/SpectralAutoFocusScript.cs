/*
 * Runs a spectral autofocus on its own, outside a measurement series. Callers lock with Lock, call
 * DoAutoFocus, then Unlock. DoAutoFocus refuses to start while any sequencer is active. It
 * switches to the Raman state for the focus and returns to the video state afterwards only if that
 * was the state before.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.MCA.MicroscopeState;
using ElvoTra.COM.Sequencer;
using ElvoTra.COM.Sequencer.Autofocus;

namespace ElvoTra.ParticleScout.Measurement {
	public class SpectralAutoFocusScript {
		private readonly ISpectralAutofocus autoFocus;
		private readonly IMicroscopeStateControl stateSetter;
		private readonly IActiveSequencer activeSequencer;

		public SpectralAutoFocusScript(ISpectralAutofocus aAutoFocus, IMicroscopeStateControl aStateSetter, IActiveSequencer aActiveSequencer) {
			autoFocus = aAutoFocus;
			stateSetter = aStateSetter;
			activeSequencer = aActiveSequencer;
		}

		/// <summary>
		/// Locks autofocus first; if the state lock fails, the autofocus lock is released again so
		/// nothing stays half-locked. Unlock releases in reverse order.
		/// </summary>
		public bool Lock() {
			if (!autoFocus.LockAndSetParams()) {
				return false;
			}

			if (!stateSetter.Lock()) {
				autoFocus.Unlock();
				return false;
			}
			return true;
		}

		public void Unlock() {
			stateSetter.Unlock();
			autoFocus.Unlock();
		}
		
		public async Task DoAutoFocus(CancellationToken ct) {
			if (activeSequencer.IsSequencerActive()) {
				DialogHelper.ShowInformation("Measurement not possible. Sequencer/Measurement already running: " + activeSequencer.GetActiveSequencerName(), "ElvoTra Information", null);
				return;
			}

			MicroscopeState lastState = stateSetter.GetState();
			await stateSetter.SetRamanState();  // autofocus does work in video state, but it is probably better to use the raman state
			try {
				await autoFocus.PerformAutofocus(ct);
			} finally {
				if (lastState == MicroscopeState.Video) {
					await stateSetter.SetVideoState();
				}
			}
		}
	}
}
