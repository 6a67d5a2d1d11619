/*
 * Imitates an active sequencer without any hardware. IsActive and ActiveSequencerName are bindable
 * properties. Stopping or waiting pauses one second and clears IsActive, and the result is built
 * from two editable parameters.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;

namespace ElvoTra.COM.Sequencer
{
	public class ActiveSequencerDummyVM : VMBase, IActiveSequencer
	{
		#region Attributes


		private bool isActive;
		/// <summary>
		/// This name is returned only while IsActive is true; otherwise GetActiveSequencerName
		/// returns null.
		/// </summary>
		private string activeSequencerName = "Oszi";


		#endregion


		#region Construction


		public ActiveSequencerDummyVM()
		{
			// Until it is changed, the simulated result is a plain Finished.
			SequencerFinishedStatus.Value = ElvoTra.COM.Sequencer.SequencerFinishedStatus.Finished;
		}


		#endregion


		#region Properties


		public bool IsActive
		{
			get => isActive;
			set
			{
				if (isActive != value)
				{
					isActive = value;
					PropChanged(nameof(IsActive));
				}
			}
		}

		public string ActiveSequencerName
		{
			get => activeSequencerName;
			set
			{
				if (activeSequencerName != value)
				{
					activeSequencerName = value;
					PropChanged(nameof(ActiveSequencerName));
				}
			}
		}


		public EnumParameter<SequencerFinishedStatus> SequencerFinishedStatus { get; } = new EnumParameter<SequencerFinishedStatus>("SequencerState");
		public StringParameter SequencerFailedMessage { get; } = new StringParameter("SeqencerFailed");


		#endregion


		#region Methods


		public string GetActiveSequencerName()
		{
			if (!isActive)
			{
				return null;
			}
			return ActiveSequencerName;
		}

		public bool IsSequencerActive()
		{
			return isActive;
		}

		public async Task StopActiveSequencerAndWaitUntilFinished()
		{
			Logger.LogWithCall();
			if (IsActive)
			{
				await Task.Delay(1000);
				IsActive = false;
			}
		}

		async Task<SequencerExecutionResult> IActiveSequencer.WaitActiveSequencerFinished(CancellationToken ct)
		{
			Logger.LogWithCall();
			if (IsActive)
			{
				// The one-second pause happens only when a sequencer is active; otherwise the
				// result returns at once.
				await Task.Delay(1000);
				IsActive = false;
			}
			return new SequencerExecutionResult(SequencerFinishedStatus.Value, SequencerFailedMessage.Value);
		}


		#endregion
	}
}
