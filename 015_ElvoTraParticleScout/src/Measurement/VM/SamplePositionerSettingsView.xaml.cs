/*
 * Constructs a WPF UserControl whose layout is declared in its XAML markup.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Measurement.VM;

public partial class SamplePositionerSettingsView : UserControl
{
	public SamplePositionerSettingsView()
	{
		InitializeComponent();
	}
}
