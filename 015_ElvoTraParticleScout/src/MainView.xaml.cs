using System.Windows.Controls;

namespace ElvoTra.ParticleScout
{
    /// <summary>
    /// The frame of the particle scout: navigation and project commands on top, the current screen in
    /// MainContentControl.
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
