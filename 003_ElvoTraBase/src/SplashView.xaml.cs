/*
 * Code-behind for a splash view control; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace ElvoTra.Base
{
    public partial class SplashView : UserControl
    {
        public SplashView()
        {
            InitializeComponent();
        }
    }
}
