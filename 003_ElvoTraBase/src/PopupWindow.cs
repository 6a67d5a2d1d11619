using System;
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base
{
    /// <summary>
    /// Small window that hosts a view beside its placement target or the mouse and closes itself
    /// when it loses activation. The window carries this object in its Tag, so ElvoTraWindow can
    /// see that a popup is closing.
    /// </summary>
    public class PopupWindow
    {
        internal class PopupOpenInfo : WindowOpenInfo
        {
            public UIElement PlacementTarget { get; set; }
        }

        private ElvoTraPopupWindow window;

        public FrameworkElement HostedContent { get; set; }
        public bool ShowBorder { get; set; } = true;
        public string Title { get; set; }
        public double MinWidth { get; set; }
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public double? InitialWidth { get; set; }
        public double? InitialHeight { get; set; }
        public Thickness Padding { get; set; }
        public WindowOpenPosition OpenPosition { get; set; } = WindowOpenPosition.Mouse;
        public UIElement PlacementTarget { get; set; }

        /// <summary>
        /// Set while the popup itself opens a context menu or combo box, so its closing does not
        /// hand activation to the parent window.
        /// </summary>
        public bool TemporaryDontActivateParentWindow { get; set; }
        public bool TemporaryForceActivateParentWindow { get; set; }

        public event Action OnClosed;

        public bool IsOpen
        {
            get => window != null;
            set
            {
                if (value && window == null)
                    Show();
                else if (!value && window != null)
                    window.Close();
            }
        }

        public void Show()
        {
            if (window != null)
                return;
            var newWindow = new ElvoTraPopupWindow
            {
                Tag = this,
                Title = Title ?? "",
                MinWidth = MinWidth,
                MaxHeight = MaxHeight,
                ShowInTaskbar = false,
                WindowStyle = ShowBorder ? WindowStyle.ToolWindow : WindowStyle.None,
                ResizeMode = ShowBorder ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize,
                Content = new Border { Padding = Padding, Child = HostedContent },
            };
            WindowHelper.SetOwnerToActiveWindow(newWindow);
            var openInfo = new PopupOpenInfo { Position = OpenPosition, PlacementTarget = PlacementTarget };
            WindowOpenInfoPropertySetter.SetWindowPropertiesFromOpenInfo(new WindowOpenInfoAndWindow(newWindow, openInfo), (int?)InitialWidth, (int?)InitialHeight);
            newWindow.Deactivated += (s, e) =>
            {
                if (!TemporaryDontActivateParentWindow && newWindow.IsVisible)
                    newWindow.Close();
            };
            newWindow.Closed += (s, e) =>
            {
                newWindow.Content = null;
                window = null;
                OnClosed?.Invoke();
            };
            window = newWindow;
            newWindow.Show();
            newWindow.Activate();
        }

        /// <summary>
        /// Remote-control tools can leave a window that opened off screen at its first place; this
        /// runs aAdjustPosition again whenever the window is shown or its size changes while
        /// aIsActive says so.
        /// </summary>
        public static void RegisterBugfixForTeamViewer(Window aWindow, Func<bool> aIsActive, Action aAdjustPosition)
        {
            aWindow.SizeChanged += (s, e) =>
            {
                if (aIsActive())
                    aAdjustPosition();
            };
            aWindow.IsVisibleChanged += (s, e) =>
            {
                if (aWindow.IsVisible && aIsActive())
                    aAdjustPosition();
            };
        }
    }
}
