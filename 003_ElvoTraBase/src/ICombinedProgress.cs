/*
 * Bundles progress channels for main text, detail text and percentage, along with a caption,
 * custom channels and optional cancellation through a token source.
 */
using System;

namespace ElvoTra.Base
{
	public interface ICombinedProgress : IDisposable
	{
		string Caption { get; }
		IProgress<string> MainText { get; }
		IProgress<string> DetailText { get; }
		IProgress<IProgressReportPercentage> Percentage { get; }
		IProgress<string> CreateCustomProgress();
		void Clear();

		bool IsCancelable { get; }
		System.Threading.CancellationTokenSource GetOrCreateCTS();
    }
}
