/*
 * Switches the sequencer off and on through the control's administrative actions and remembers
 * whether this instance switched it off, so repeated calls do nothing. The dummy VM implements the
 * same interface with a bindable flag that needs no connection.
 */
using System;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
	public class EnableDisableSequencerException : Exception
	{
		public EnableDisableSequencerException(string message) : base(message) { }
	}


	public class EnableDisableSequencer : IEnableDisableSequencer
	{
		private readonly IWITecControlAdministrativeActions elvotraControlAdminActions;

		/// <summary>
		/// Starts false, and it only reflects a disable done through this instance.
		/// </summary>
		private bool sequencerDisabled;

		public EnableDisableSequencer(IWITecControlAdministrativeActions aElvoTraControlAdminActions) 
		{
			elvotraControlAdminActions = aElvoTraControlAdminActions;
		}

		async Task IEnableDisableSequencer.EnableSequencer()
		{
			Logger.LogWithCall();
			// Enabling is skipped unless this instance disabled the sequencer earlier.
			if (!sequencerDisabled)
			{
				return;
			}

			var aSuccess = false;
			// The blocking admin call runs on the thread pool, and its result comes back through
			// the captured variable.
			await Task.Run(() => aSuccess = elvotraControlAdminActions.EnableSequencer());
			if (!aSuccess)
			{
				// The flag stays true here, so a later EnableSequencer call tries again.
				throw new EnableDisableSequencerException("Unable to enable sequencer");
			}
			sequencerDisabled = false;
		}

		async Task<bool> IEnableDisableSequencer.DisableSequencer()
		{
			Logger.LogWithCall();
			// Returning false lets the caller tell that this call did not disable anything itself.
			if (sequencerDisabled)
			{
				return false;
			}

			var aSuccess = false;
			await Task.Run(() => aSuccess = elvotraControlAdminActions.DisableSequencer());			
			sequencerDisabled = aSuccess;

			return sequencerDisabled;
		}
	}


	public class DummyEnableDisableSequencerVM : VMBase, IEnableDisableSequencer
	{
		#region Attributes


		private bool areSequencerEnabled = true;


		#endregion


		#region Properties


		public bool AreSequencerEnabled
		{
			get => areSequencerEnabled;
			set
			{
				if (areSequencerEnabled != value)
				{
					areSequencerEnabled = value;
					PropChanged(nameof(AreSequencerEnabled));
				}
			}
		}


		#endregion


		#region Methods


		/// <summary>
		/// Returns true only when this call moves the flag from enabled to disabled.
		/// </summary>
		Task<bool> IEnableDisableSequencer.DisableSequencer()
		{
			Logger.LogWithCall();
			if (AreSequencerEnabled)
			{
				AreSequencerEnabled = false;
				return Task.FromResult(true);
			}
			return Task.FromResult(false);
		}

		Task IEnableDisableSequencer.EnableSequencer()
		{
			Logger.LogWithCall();
			if (!AreSequencerEnabled)
			{
				AreSequencerEnabled = true;
			}			
			return Task.CompletedTask;
		}

		#endregion
	}
}
