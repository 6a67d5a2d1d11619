/*
 * Turns a measured spectrum, held as text in an acquisition result, into database spectrum objects
 * via the ASCII importer, one per imported spectrum and all with the same caption. Also builds the
 * display name for a particle's spectrum.
 */
using System.IO;
using System.Linq;
using ElvoTra.Base.Persistence.SpectrumImporter;
using ElvoTra.COM.Sequencer.SingleSpectrum;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.Measurement {
	public static class SpectrumHelper {

		public static ArbitrarySpacedRamanSpectrumDB[] ConvertToArbitrarySpaced(SpectraAsStringWithAcquisitionInfo aSpectrumAsString, string aCaption) {
			using (Stream stream = generateStreamFromString(aSpectrumAsString.SpectraOrNull)) {
				return ElvoTraASCIIImporter.Import(stream)
					.Select(x => ArbitrarySpacedHelper.FromImportedSpectrum(x, aCaption)).ToArray();
			}
		}

		/// <summary>
		/// The writer is flushed and the position rewound to 0 so the importer reads from the
		/// start. The writer is not disposed, because disposing a StreamWriter also closes its
		/// stream.
		/// </summary>
		private static Stream generateStreamFromString(string s) {
			var stream = new MemoryStream();
			var writer = new StreamWriter(stream);
			writer.Write(s);
			writer.Flush();
			stream.Position = 0;
			return stream;
		}

		public static string CreateSpectrumNameFromParticleName(string particleName) {
			return "Particle " + particleName;
		}
	}
}
