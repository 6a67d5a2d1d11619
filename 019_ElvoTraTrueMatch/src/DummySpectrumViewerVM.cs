/*
 * Spectrum viewer over a dummy database manager. It shows the first dummy search spectrum,
 * converted to equidistant spacing, as its search spectrum.
 */
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
	public class DummySpectrumViewerVM : SpectrumViewerVM
	{
		public DummySpectrumViewerVM() : base(DatabaseManager.CreateNewDummy())
		{
			var searchSpectrum = SearchSpectrum.GetDummyList()[0];
			var equidistantRamanSpectrum = ArbitrarySpacedHelper.CreateEquidistantRamanSpectrum(searchSpectrum.OriginalSpectrumArbitrarySpaced);
			SearchSpectrumOrNull = equidistantRamanSpectrum;
		}
	}
}
