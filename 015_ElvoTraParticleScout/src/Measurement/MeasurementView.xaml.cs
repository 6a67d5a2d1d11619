/*
 * WPF user control whose constructor builds its layout from the XAML markup at construction.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Measurement
{

    public partial class MeasurementView : UserControl
    {
        public MeasurementView()
        {
            this.InitializeComponent();
        }
    }
}
