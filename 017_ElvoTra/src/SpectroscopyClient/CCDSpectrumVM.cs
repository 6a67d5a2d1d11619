/*
 * Holds the bindable state of the spectrum view: the displayed spectrum registered as a series of
 * the graph viewer, the integration time parameter, the desired X unit, and an extra text that
 * raises change notification only when its value actually changes.
 */
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.SpectroscopyClient
{
    using ElvoTra.Base;
    using ElvoTra.Base.UI.GraphViewer;

    public class CCDSpectrumVM : VMBase
    {
        public readonly DisplaySpectrum RamanData = new DisplaySpectrum();
        public GraphViewerVM GraphViewerVM { get; } = new GraphViewerVM();

        public DoubleParameter IntegrationTimeSeconds { get; } = new DoubleParameter("Integration Time [s]", 0, 100, 0.1);

        public EnumParameter<SpectrumDisplayXUnit> XUnit { get; } = new EnumParameter<SpectrumDisplayXUnit>("Desired X Unit");

        public CCDSpectrumVM()
        {
            // The spectrum series is added once here, so later assignments to RamanData.Spectrum
            // change the data of a series the graph viewer already holds.
            GraphViewerVM.DataSeriesList.Add(RamanData);
        }

        private string integrationTimeAdditionalText = null;
        public string IntegrationTimeAdditionalText
        {
            get => integrationTimeAdditionalText;
            set
            {
                // Setting an equal value raises no PropChanged, so repeated identical sets cause
                // no UI refresh.
                if (integrationTimeAdditionalText != value)
                {
                    integrationTimeAdditionalText = value;
                    PropChanged(nameof(IntegrationTimeAdditionalText));
                }
            }
        }
    }
}
