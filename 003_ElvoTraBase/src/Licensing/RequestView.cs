using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base.Licensing
{
    /// <summary>
    /// Interaction logic for RequestView.xaml
    /// </summary>
    public partial class RequestView : UserControl
    {
        public RequestView()
        {
            // Builds the XAML-defined layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
