using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.ParticleScout
{
    /// <summary>
    /// The frame of the particle scout: navigation, project and measurement commands on top, the
    /// particle manager's actions at the side, the current screen in MainContentControl.
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
            // The view gets its view model before ParticleScoutMain sets the commands, and most of
            // them raise no change: the bindings read them again once the host shows the view.
            Loaded += (s, e) =>
            {
                var vm = DataContext;
                DataContext = null;
                DataContext = vm;
            };
        }
    }
}
