/*
 * Holds the ordered results a dialog offers and which one is preselected, and relays a chosen
 * result to subscribers through OnCloseRequest. The constructor validates and copies the results
 * and preselects the first. The static presets build a fresh instance on every access, and most of
 * them then override the preselection.
 */
namespace ElvoTra.Base
{
	using System;
	using System.Linq;

	public class ElvoTraDialogResults
	{
		private ElvoTraDialogResult preSelectedResult;


		/// <summary>
		/// A new instance per get means a changed PreSelectedResult or an OnCloseRequest handler
		/// never carries over to another dialog using the same preset.
		/// </summary>
		public static ElvoTraDialogResults OK { get => new ElvoTraDialogResults(ElvoTraDialogResult.OK); }

		public static ElvoTraDialogResults OKCancel { get => new ElvoTraDialogResults(ElvoTraDialogResult.OK, ElvoTraDialogResult.Cancel) { PreSelectedResult = ElvoTraDialogResult.Cancel }; }

		public static ElvoTraDialogResults OKCancel_OKPreselected { get => new ElvoTraDialogResults(ElvoTraDialogResult.OK, ElvoTraDialogResult.Cancel) { PreSelectedResult = ElvoTraDialogResult.OK }; }

		public static ElvoTraDialogResults YesNo { get => new ElvoTraDialogResults(ElvoTraDialogResult.Yes, ElvoTraDialogResult.No) { PreSelectedResult = ElvoTraDialogResult.No }; }

		public static ElvoTraDialogResults YesNo_YesPreselected { get => new ElvoTraDialogResults(ElvoTraDialogResult.Yes, ElvoTraDialogResult.No) { PreSelectedResult = ElvoTraDialogResult.Yes }; }

		public static ElvoTraDialogResults YesNoCancel { get => new ElvoTraDialogResults(ElvoTraDialogResult.Yes, ElvoTraDialogResult.No, ElvoTraDialogResult.Cancel) { PreSelectedResult = ElvoTraDialogResult.Cancel }; }

		public static ElvoTraDialogResults SaveCancel { get => new ElvoTraDialogResults(ElvoTraDialogResult.Save, ElvoTraDialogResult.Cancel) { PreSelectedResult = ElvoTraDialogResult.Cancel }; }


		public ElvoTraDialogResults(params ElvoTraDialogResult[] aResults)
		{
			Guard.HasItems(aResults, nameof(aResults));
			throwIfDuplicateResults(aResults);

			// The array is copied, so later changes to the caller's array do not alter Results.
			Results = (ElvoTraDialogResult[])aResults.Clone();
			preSelectedResult = Results.First();
		}

		private static void throwIfDuplicateResults(ElvoTraDialogResult[] aResults)
		{
			// Each entry is compared by reference with every earlier one; for (OK, Cancel, OK) the
			// check at i = 2, j = 0 throws "Duplicate Result: OK".
			for (int i = 0; i < aResults.Length; i++)
			{
				for (int j = 0; j < i; j++)
				{
					if (aResults[i] == aResults[j])
					{
						throw new ArgumentException("Duplicate Result: " + aResults[i]);
					}
				}
			}
		}

		public ElvoTraDialogResult[] Results { get; private set; }
		public ElvoTraDialogResult PreSelectedResult
		{
			get => preSelectedResult;
			set
			{
				// Validation runs only on a change, so reassigning the current value is always
				// accepted; any other value must be one of Results or the setter throws.
				if (value != preSelectedResult)
				{
					throwIfValueNotInResults(value, Results);
					preSelectedResult = value;
				}
			}
		}

		private static void throwIfValueNotInResults(ElvoTraDialogResult aResultToFind, ElvoTraDialogResult[] aResults)
		{
			if (!aResults.Any(x => x == aResultToFind))
			{
				throw new ArgumentException("PreSelected Result must be one of the Results !");
			}
		}

		public event Action<ElvoTraDialogResult> OnCloseRequest;

		public void DoClose(ElvoTraDialogResult aResult) => OnCloseRequest?.Invoke(aResult);

		/// <summary>
		/// Joins captions with " - ", so YesNoCancel gives "Yes - No - Cancel".
		/// </summary>
		public override string ToString()
		{
			string resultString = "";
			for (int i = 0; i < Results.Length; i++)
			{
				if (i > 0)
				{
					resultString += " - ";
				}
				resultString += Results[i].ResultCaption;
			}
			return resultString;
		}
	}
}
