using System.Windows;

namespace ElvoTra.LicenseManagerApp
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Loads the XAML only; App sets DataContext and Title after construction.
		/// </summary>
		public MainWindow() => InitializeComponent();
	}
}
