/*
 * Creates a non-modal ElvoTraWindow around a given element, shows it and returns it. Every
 * overload funnels into the five-argument ShowWindow, which builds the window, applies position
 * and optional size from a WindowOpenInfo, and then calls Show.
 */
using System.Windows;

namespace ElvoTra.Base
{
    public class WindowCreator
    {
        public static ElvoTraWindow ShowWindowInScreenCenter(UIElement aUIElement, string aTitle)
        {
            return ShowWindowInScreenCenter(aUIElement, aTitle, null, null);
        }

        /// <summary>
        /// Centers the window on the screen; a null width or height is passed on unchanged to the
        /// property setter.
        /// </summary>
        public static ElvoTraWindow ShowWindowInScreenCenter(UIElement aUIElement, string aTitle, int? aWidth, int? aHeight)
        {
            var openInfo = new WindowOpenInfo(WindowOpenPosition.CenterScreen);
            return ShowWindow(aUIElement, aTitle, aWidth, aHeight, openInfo);
        }

        public static ElvoTraWindow ShowWindow(UIElement aUIElement, string aTitle, WindowOpenInfo aOpenInfo)
        {
            return ShowWindow(aUIElement, aTitle, null, null, aOpenInfo);
        }

        public static ElvoTraWindow ShowWindow(UIElement aUIElement, string aTitle, int? aWidth, int? aHeight, WindowOpenInfo aOpenInfo)
        {
            var window = createWindow(aUIElement, aTitle);
            // Position and size are applied before Show, so the window first appears with them
            // already set.
            WindowOpenInfoPropertySetter.SetWindowPropertiesFromOpenInfo(new WindowOpenInfoAndWindow(window, aOpenInfo), aWidth, aHeight);
            window.Show();
            return window;
        }

        private static ElvoTraWindow createWindow(UIElement aUIElement, string aTitle)
        {
            var result = new ElvoTraWindow();

            // A blank title is replaced by the application name, or "ElvoTra" when that is null.
            if (string.IsNullOrWhiteSpace(aTitle))
                aTitle = ElvoTraApplicationNameAndVersion.ApplicationName ?? "ElvoTra";
            result.Title = aTitle;
            result.Content = aUIElement;
            // The window is kept off the taskbar and its minimize button is hidden.
            result.ShowInTaskbar = false;
            WindowHelper.HideMinimizeButton(result);
            return result;
        }
    }
}
