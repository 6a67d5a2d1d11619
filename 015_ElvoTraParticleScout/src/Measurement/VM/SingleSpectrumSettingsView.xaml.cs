/*
 * The constructor does nothing but load this control's XAML-defined content.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Measurement.VM;

public partial class SingleSpectrumSettingsView : UserControl
{
	public SingleSpectrumSettingsView()
	{
		InitializeComponent();
	}
}
