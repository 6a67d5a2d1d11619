/*
 * WPF UserControl code-behind that adds no logic beyond loading its XAML.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Measurement.VM;

public partial class SortListStrategySelectorView : UserControl
{
    public SortListStrategySelectorView()
    {
        this.InitializeComponent();
    }
}
