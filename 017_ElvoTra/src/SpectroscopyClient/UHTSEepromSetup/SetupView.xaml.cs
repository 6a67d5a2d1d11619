using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
    /// <summary>
    /// Interaction logic for SetupView.xaml
    /// </summary>
    public partial class SetupView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; the constructor adds no other setup.
        /// </summary>
        public SetupView()
        {
            // Builds the controls declared in SetupView.xaml; named elements are null before this.
            InitializeComponent();
        }
    }
}
