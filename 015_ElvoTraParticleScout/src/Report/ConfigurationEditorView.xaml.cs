using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Report
{
	/// <summary>
	/// Interaction logic for ConfigurationEditorView.xaml
	/// </summary>
	public partial class ConfigurationEditorView : UserControl
	{
		public ConfigurationEditorView()
		{
			// Loads the XAML; the named buttons stay null until this runs.
			InitializeComponent();
		}
	}
}
