/*
 * Reports on whichever sequencer the control is running, using status parameters looked up once in
 * the constructor. It can stop that sequencer and wait for it to end by polling the active flag
 * every 100 ms. WaitActiveSequencerFinished then parses the status text into a
 * SequencerExecutionResult. If the wait is cancelled, it first stops the sequencer and waits for
 * it to finish, then rethrows.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer
{
	public class ActiveSequencer : IActiveSequencer
	{
		#region Attributes


		private readonly IWITecControlParameters parameters;
		private readonly IWITecControlParameterLocker parameterLocker;


		private readonly ICOMBoolParameter isSequencerActive;
		private readonly ICOMStringParameter activeSequencerName;
		private readonly ICOMTriggerParameter stopSequencer;
		private readonly ICOMStringParameter statusOrResultParameter;


		#endregion


		#region Construction


		public ActiveSequencer(IWITecControlParameters aParameters, IWITecControlParameterLocker aParameterLocker)
		{
			parameters = aParameters;
			parameterLocker = aParameterLocker;

			// All four parameters are fetched once here and reused by every later call.
			isSequencerActive = parameters.GetBoolParameter("Status|Software|Sequencers|IsASequencerActive");
			activeSequencerName = parameters.GetStringParameter("Status|Software|Sequencers|ActiveSequencer|Name");
			stopSequencer = parameters.GetTriggerParameter("UserParameters|StopSequencer");
			statusOrResultParameter = parameters.GetStringParameter("Status|Software|Sequencers|StatusOrResult");
		}


		#endregion


		#region Methods


		string IActiveSequencer.GetActiveSequencerName()
		{
			return getActiveSequencerNameOrNull();
		}

		bool IActiveSequencer.IsSequencerActive()
		{
			return isSequencerActive.GetValue();
		}

		Task IActiveSequencer.StopActiveSequencerAndWaitUntilFinished()
		{
			Logger.LogWithCall();
			return stopAndWaitUntilFinished();			
		}

		async Task<SequencerExecutionResult> IActiveSequencer.WaitActiveSequencerFinished(CancellationToken ct)
		{
			Logger.LogWithCall();
			try
			{
				await waitUntilFinished(ct);
			}
			catch (OperationCanceledException)
			{
				// Stops the sequencer so it does not keep running after the caller gave up, then
				// rethrows the cancellation.
				await stopAndWaitUntilFinished();
				throw;
			}
			// The status text is read only after the active flag has cleared.
			var executionResult = getSequencerExecutionResult(statusOrResultParameter.GetValue());
			Logger.LogWithCall("Sequencer result: " + executionResult.ToString());
			return executionResult;
		}

		/// <summary>
		/// Expects "Status" or "Status|Message". For example, "Error|Laser off" gives
		/// FinishedWithError with the message "Laser off". Plain "Warning" gives
		/// FinishedWithWarning with a null message. In "A|B|C" only A and B are used.
		/// </summary>
		private static SequencerExecutionResult getSequencerExecutionResult(string aResult)
		{
			string failedMessage = null;
			var splitResults = aResult.Split('|');
			if (splitResults.Length > 1)
			{
				aResult = splitResults[0];
				failedMessage = splitResults[1];
			}

			// Empty or whitespace status text counts as a normal Finished.
			var sequencerFinishStatus = string.IsNullOrWhiteSpace(aResult) ? SequencerFinishedStatus.Finished : getSequencerFinishedStatusFromString(aResult);
			return new SequencerExecutionResult(sequencerFinishStatus, failedMessage);
		}

		private static SequencerFinishedStatus getSequencerFinishedStatusFromString(string aResult)
		{
			SequencerFinishedStatus status;
			switch (aResult)
			{
				case "Warning":
					status = SequencerFinishedStatus.FinishedWithWarning;
					break;
				case "Error":
					status = SequencerFinishedStatus.FinishedWithError;
					break;
				case "StoppedByUser":
					status = SequencerFinishedStatus.StoppedByUser;
					break;
				case "Finished":
					status = SequencerFinishedStatus.Finished;
					break;
				default:
					// Unknown text throws ArgumentException, and this passes out of
					// WaitActiveSequencerFinished.
					throw new ArgumentException($"Unknown sequencer finished status: {aResult}");
			}
			return status;
		}

		/// <summary>
		/// If reading the name throws UnauthorizedAccessException, the method returns null instead.
		/// </summary>
		private string getActiveSequencerNameOrNull()
		{
			string sequencerName = null;
			try
			{
				sequencerName = activeSequencerName.GetValue();
			}
			catch (UnauthorizedAccessException) 
			{
			}
			return sequencerName;
		}

		/// <summary>
		/// Waits at least 100 ms even when no sequencer is active, because it delays before the
		/// first check. Only the delay observes ct, and its cancellation exception is an
		/// OperationCanceledException.
		/// </summary>
		private async Task waitUntilFinished(CancellationToken ct)
		{
			await Task.Run(async () =>
			{
				do
				{
					await Task.Delay(100, ct);
				} while (isSequencerActive.GetValue());
			});
		}

		private async Task stopAndWaitUntilFinished()
		{
			// The lock covers only the trigger call and is released before the wait begins.
			using (parameterLocker.LockParameter(stopSequencer))
			{
				await Task.Run(() =>
				{
					stopSequencer.ExecuteTrigger();
				});
			}
			// Uses CancellationToken.None, so this wait lasts until the active flag clears.
			await waitUntilFinished(CancellationToken.None);
		}

		#endregion
	}
}
