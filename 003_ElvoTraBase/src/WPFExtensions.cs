using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base
{
    public static class WPFExtensions
    {
        public static void AddChildElvoTra(this Panel aPanel, UIElement aChild)
        {
            aPanel.Children.Add(aChild);
        }
    }
}
