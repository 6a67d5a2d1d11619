/*
 * Code-behind for an about view that opens a clicked hyperlink by starting a process on the link's
 * URI text as written, then marks the navigation handled.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ElvoTra.Base
{
    public partial class ElvoTraAboutView : UserControl
    {
        public ElvoTraAboutView()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.OriginalString));
            e.Handled = true;
        }
    }
}
