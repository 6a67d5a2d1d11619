/*
 * Code-behind for a WPF user control; its constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch {
    /// <summary>
    /// Interaction logic for DatabaseSearchExportView.xaml
    /// </summary>
    public partial class DatabaseSearchExportView : UserControl {
        public DatabaseSearchExportView() {
            // Named child elements from the XAML stay null until this call has run.
            InitializeComponent();
        }
    }
} 
