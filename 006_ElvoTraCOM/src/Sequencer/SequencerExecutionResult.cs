/*
 * Holds the finished status and optional message of one sequencer run, and turns failures into
 * SequencerFailedException. StoppedByUser and FinishedWithError always throw, and Finished never
 * does. FinishedWithWarning throws unless warnings are ignored, either by argument or through the
 * stored IgnoreWarning.
 */
using System;
using ElvoTra.Base;

namespace ElvoTra.COM.Sequencer
{
	public class SequencerExecutionResult
	{
		public SequencerExecutionResult(SequencerFinishedStatus aFinishedStatus, string aFailedMessageOrNull)
		{
			FinishedStatus = aFinishedStatus;
			FailedMessageOrNull = aFailedMessageOrNull;
		}

		public SequencerFinishedStatus FinishedStatus { get; }

		public string FailedMessageOrNull { get; }

		/// <summary>
		/// Set through SetIgnoreWarning, and used only by the overload of ThrowIfFailed without
		/// parameters.
		/// </summary>
		public bool IgnoreWarning { get; private set; }

		public void SetIgnoreWarning(bool aIgnoreWarning)
		{
			IgnoreWarning = aIgnoreWarning;
		}

		public void ThrowIfFailed(bool aIgnoreWarning)
		{
			throwIfFailed(aIgnoreWarning);
		}

		public void ThrowIfFailed()
		{
			throwIfFailed(IgnoreWarning);
		}

		private void throwIfFailed(bool aIgnoreWarning)
		{
			if (FinishedStatus == SequencerFinishedStatus.StoppedByUser|| FinishedStatus == SequencerFinishedStatus.FinishedWithError)
			{
				throw new SequencerFailedException(FinishedStatus, ToString());
			}
			if (FinishedStatus == SequencerFinishedStatus.FinishedWithWarning && !aIgnoreWarning)
			{
				throw new SequencerFailedException(FinishedStatus, ToString());
			}
		}

		public override string ToString()
		{
			// For example, FinishedWithError with "Laser off" gives "Sequencer " plus the status
			// description, then ": Laser off".
			var result = "Sequencer " + ElvoTraDescriptionAttribute.GetDescriptionOrToString(FinishedStatus);
			if (FailedMessageOrNull != null)
			{
				result += ": " + FailedMessageOrNull;
			}
			return result;
		}

		/// <summary>
		/// One static instance shared by every user, so SetIgnoreWarning on it affects all of them.
		/// </summary>
		public static SequencerExecutionResult Finished = new SequencerExecutionResult(SequencerFinishedStatus.Finished, null);
	}

	public class SequencerFailedException : Exception
	{
		public SequencerFinishedStatus Status { get; }

		public SequencerFailedException(SequencerFinishedStatus status, string message) : base(message) { Status = status; }
	}
}
