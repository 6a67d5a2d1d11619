using System.Windows;

namespace ElvoTra.UserManagerApp {
    public partial class MainWindow : Window {
        /// <summary>
        /// App_Startup never creates this window, and App.xaml sets no StartupUri.
        /// </summary>
        public MainWindow() {
            InitializeComponent();
        }
    }
}
