/*
 * Creates a WPF user control whose visual content is defined in its XAML markup and loaded by the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace ElvoTra.ExportManagerApp
{
    /// <summary>
    /// Interaction logic for GraphExporterWaterfallView.xaml
    /// </summary>
    public partial class GraphExporterWaterfallView : UserControl
    {
        #region Konstruktoren

        public GraphExporterWaterfallView()
        {
            // Loads the compiled XAML; named elements stay null until this call returns.
            InitializeComponent();
        }

        #endregion

    }
}
