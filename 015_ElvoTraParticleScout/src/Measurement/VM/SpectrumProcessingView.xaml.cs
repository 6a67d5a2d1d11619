/*
 * Partial class joined with the generated XAML code; constructing it builds the declared visual
 * tree.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Measurement.VM;

public partial class SpectrumProcessingView : UserControl
{
	public SpectrumProcessingView()
	{
		InitializeComponent();
	}
}
