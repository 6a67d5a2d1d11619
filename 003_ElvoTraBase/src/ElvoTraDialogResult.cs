/*
 * Describes a dialog result as a caption plus an optional tooltip, with shared static instances
 * for the standard choices; a subclass adds an action run on click.
 */
namespace ElvoTra.Base
{
	using System;

	public class ElvoTraDialogResult
	{
		public static readonly ElvoTraDialogResult OK = new ElvoTraDialogResult(nameof(OK));
		public static readonly ElvoTraDialogResult Cancel = new ElvoTraDialogResult(nameof(Cancel));
		public static readonly ElvoTraDialogResult Yes = new ElvoTraDialogResult(nameof(Yes));
		public static readonly ElvoTraDialogResult No = new ElvoTraDialogResult(nameof(No));
		public static readonly ElvoTraDialogResult Save = new ElvoTraDialogResult(nameof(Save));
		public static readonly ElvoTraDialogResult Ignore = new ElvoTraDialogResult(nameof(Ignore));
		public static readonly ElvoTraDialogResult Retry = new ElvoTraDialogResult(nameof(Retry));
		public readonly string ResultCaption;
		public readonly object ToolTipOrNull;

		public ElvoTraDialogResult(string aResultCaption, object aToolTipOrNull = null)
		{
			// Null, empty or whitespace captions are rejected, since ToString returns the caption.
			if (string.IsNullOrWhiteSpace(aResultCaption))
			{
				throw new ArgumentNullException(nameof(aResultCaption));
			}
			ResultCaption = aResultCaption;
			ToolTipOrNull = aToolTipOrNull;
		}

		/// <summary>
		/// Comparisons use reference equality, so only the shared static instances match; a new
		/// result captioned "OK" is neither positive nor negative. Save counts as positive.
		/// </summary>
		public bool IsYesOrOK() => this == OK || this == Yes || this == Save;

		public bool IsNoOrCancel() => this == Cancel || this == No;

		public override string ToString() => ResultCaption;
	}

	public class ElvoTraDialogResultClickWithoutClose : ElvoTraDialogResult
	{
		private readonly Action onClickAction;

		public ElvoTraDialogResultClickWithoutClose(Action aOnClickAction, string aResultCaption, string aToolTipOrNull = null)
			: base(aResultCaption, aToolTipOrNull)
		{
			onClickAction = aOnClickAction;
		}

		/// <summary>
		/// Does nothing when no action was supplied.
		/// </summary>
		public void SendOnClick() => onClickAction?.Invoke();
	}
}
