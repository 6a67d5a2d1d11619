/*
 * Code-behind for the spectrum viewer control, whose constructor only loads the layout declared in
 * its markup.
 */
using System.Windows;
using System.Windows.Controls;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Interaction logic for SpectrumViewerView.xaml
    /// </summary>
    public partial class SpectrumViewerView : UserControl
    {
        public SpectrumViewerView()
        {
            InitializeComponent();
        }
    }
}
