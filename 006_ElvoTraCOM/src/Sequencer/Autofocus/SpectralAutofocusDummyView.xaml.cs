using System.Windows.Controls;

namespace ElvoTra.COM.Sequencer.Autofocus
{
	/// <summary>
	/// Interaction logic for SpectralAutofocusDummyView.xaml
	/// </summary>
	public partial class SpectralAutofocusDummyView : UserControl
	{
		public SpectralAutofocusDummyView()
		{
			// Loads the XAML markup, which defines only an empty Grid.
			this.InitializeComponent();
		}
	}
}
