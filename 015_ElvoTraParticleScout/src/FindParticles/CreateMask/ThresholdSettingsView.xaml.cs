/*
 * WPF user control code-behind whose constructor only loads the layout declared in markup.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.FindParticles.CreateMask
{
    public partial class ThresholdSettingsView : UserControl
    {
        public ThresholdSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
