/*
 * Pairs a search spectrum with a database spectrum for display, and offers a factory that draws
 * the search trace in red and the database trace in blue.
 */
using System.Windows.Media;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.TrueMatch
{
    public record SearchAndDatabaseDisplaySpectrum(DisplaySpectrum SearchSpectrum, DisplaySpectrum DatabaseSpectrum)
    {
        public static SearchAndDatabaseDisplaySpectrum CreateRedAndBlue()
        {
            var searchSpectrumVM = new DisplaySpectrum()
            {
                LineColor = Colors.Red
            };

            var databaseSpectrumVM = new DisplaySpectrum()
            {
                LineColor = Colors.Blue
            };

            // Positional order is search first, then database.
            return new(searchSpectrumVM, databaseSpectrumVM);
        }
    }
}
