/*
 * A WPF user control whose constructor only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.FindParticles.CreateMask
{
	/// <summary>
	/// WatershedSettingsView.xaml
	/// </summary>
	public partial class WatershedSettingsView : UserControl
	{
		public WatershedSettingsView()
		{
			InitializeComponent();
		}
	}
}
