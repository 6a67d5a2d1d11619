/*
 * WPF user control with no logic beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base.UI.GraphViewer
{
	public partial class EditSpectralMaskView : UserControl
	{
		public EditSpectralMaskView()
		{
			// Builds the XAML-declared elements; named children are unset before this.
			InitializeComponent();
		}
	}
}
