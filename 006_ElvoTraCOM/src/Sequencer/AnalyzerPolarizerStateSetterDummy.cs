/*
 * Implements the setter interface without touching any parameter: it ignores the settings and
 * completes after a 500 ms delay.
 */
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer
{
	public class AnalyzerPolarizerStateSetterDummy : IAnalyzerPolarizerStateSetter
	{
		public async Task SetState(AnalyzerPolarizerSeriesSettings aSettings)
		{
			await Task.Delay(500).ConfigureAwait(false);
		}
	}
}
