/*
 * WPF user control whose constructor loads the layout declared in its XAML markup.
 */
using System.Windows.Controls;


namespace ElvoTra.Base.UserManagement
{
    /// <summary>
    /// Interaction logic for UserRightsManagerView.xaml
    /// </summary>
    public partial class UserRightsManagerView : UserControl
    {
        public UserRightsManagerView()
        {
            // Builds the XAML-defined elements; named elements are unset until this call runs.
            this.InitializeComponent();
        }

    }
}
