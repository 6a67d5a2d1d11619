/*
 * A WPF user control whose only code loads its XAML layout.
 */
namespace ElvoTra.COM.Sequencer.SingleSpectrum
{
	public partial class SingleSpectrumSequencerDummyView : System.Windows.Controls.UserControl
	{
		public SingleSpectrumSequencerDummyView()
		{
			// Builds the content declared in XAML; without it the control stays empty.
			InitializeComponent();
		}
	}
}
