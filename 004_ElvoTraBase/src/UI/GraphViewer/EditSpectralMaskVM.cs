/*
 * Backs the mask dialog by holding the example spectra, the current choice, the mask text
 * parameter and the single series plotted in the graph viewer. Choosing a spectrum converts its
 * nanometer x data to wavenumbers and places the result into RamanSeries, which raises that
 * series' change event.
 */
using System.Collections.Generic;
using ElvoTra.Base.Persistence.SpectrumImporter;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class EditSpectralMaskVM : VMBase
    {
        private SpectrumVM selectedSpectrum;
        public string Caption { get; }
        public GraphViewerVM GraphViewerVM { get; }
        public DisplaySpectrum RamanSeries { get; } = new DisplaySpectrum();
        public List<SpectrumVM> Spectra { get; set; }
        public SpectrumVM SelectedSpectrum
        {
            get
            {
                return selectedSpectrum;
            }
            set
            {
                if (selectedSpectrum != value)
                {
                    selectedSpectrum = value;
                    PropChanged(nameof(SelectedSpectrum));
                    // Setting null leaves the previously converted spectrum on RamanSeries, so the
                    // plot keeps showing it.
                    if (selectedSpectrum != null)
                    {
                        var imported = selectedSpectrum.Spectrum;
                        var wavenumberSpectrum = WavenumberConverter.NanometerToWavenumberTakeOnlyCorrectWavenumbers(
                            imported.YData, imported.XDataNanometer, imported.ExcitationWavelength);
                        // A new SpectrumWithCaption is built for every new selection, so listeners
                        // always receive data in wavenumbers.
                        RamanSeries.Spectrum = new SpectrumWithCaption(imported.Caption, wavenumberSpectrum.YData, wavenumberSpectrum.XDataWavenumber);
                    }
                }
            }
        }
        public StringParameter SpectralMask { get; private set; }

        public EditSpectralMaskVM(string aCaption, GraphViewerVM aGraphViewerVM)
        {
            this.Caption = aCaption;
            this.GraphViewerVM = aGraphViewerVM;
            this.SpectralMask = new StringParameter("Mask Editor");
        }
    }
    public class SpectrumVM
    {
        public readonly ImportedSpectrum Spectrum;
        public string Caption { get; }
        public SpectrumVM(ImportedSpectrum aSpectrum)
        {
            this.Spectrum = aSpectrum;
            // The caption is read once here at construction.
            Caption = Spectrum.Caption;
        }
    }
}
