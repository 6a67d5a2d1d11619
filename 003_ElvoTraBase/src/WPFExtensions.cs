/*
 * Two small WPF helpers: parsing thickness text with a fallback value, and adding a child element
 * to a panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base
{
    public static class WPFExtensions
    {
        /// <summary>"2" or "1,2,3,4" as a thickness; empty or unreadable text gives the default.</summary>
        public static Thickness ConvertStringToThicknessOrDefault(this string aText, Thickness aDefault)
        {
            // Invariant parsing means commas separate the values whatever the current culture.
            // Null, empty or blank text returns the default without calling the converter.
            try { return string.IsNullOrWhiteSpace(aText) ? aDefault : (Thickness)new ThicknessConverter().ConvertFromInvariantString(aText); }
            catch (System.FormatException) { return aDefault; }
        }

        public static void AddChildElvoTra(this Panel aPanel, UIElement aChild)
        {
            aPanel.Children.Add(aChild);
        }
    }
}
