using System.Windows.Controls;

namespace ElvoTra.TrueMatch
{
	/// <summary>
	/// Interaktionslogik für DatabaseManagerView.xaml
	/// </summary>
	public partial class DatabaseManagerView : UserControl
	{
		public DatabaseManagerView()
		{
			// Builds the named elements declared in the XAML; fields stay null until this runs.
			InitializeComponent();
		}
	}
}
