using System.Windows.Controls;

namespace ElvoTra.Base.ImageAlgorithm
{
	/// <summary>
	/// Interaction logic for DirectShowCameraViewerView.xaml
	/// </summary>
	public partial class DirectShowCameraViewerView : UserControl
	{
		public DirectShowCameraViewerView()
		{
			// Loads the XAML layout; skipping it leaves the control without its markup.
			InitializeComponent();
		}
	}
}
