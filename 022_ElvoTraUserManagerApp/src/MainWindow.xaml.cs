using System.Windows;

namespace ElvoTra.UserManagerApp {
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Markup;
    using System.Xaml;

    /// <summary>
    /// Interaction logic for MainWindow
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Classes derived from generated XAML code")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Constructor may become complex with many controls")]
    public partial class MainWindow : Window {
        /// <summary>
        /// App.xaml sets no StartupUri: App_Startup builds Main, which creates this window and shows it.
        /// The window is created and shown by Main, which sets the DataContext and the Closing and
        /// Closed handlers.
        /// </summary>
        public MainWindow() {
            // Loads the XAML layout. Controls cannot be used before this call.
            InitializeComponent();
        }
    }
}
