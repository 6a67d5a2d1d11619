/*
 * WPF user control whose content and layout come entirely from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
	/// <summary>
	/// Interaction logic for EmissionLineQuickListView.xaml
	/// </summary>
	public partial class EmissionLineQuickListView : UserControl
	{
		public EmissionLineQuickListView()
		{
			// Loads the XAML layout; without this call the control shows nothing.
			this.InitializeComponent();
		}
	}
}
