/*
 * Describes how a window opens and becomes the link between the caller and that window. The caller
 * fills in the position, owner, topmost and taskbar settings. WindowOpenInfoPropertySetter then
 * applies them before the window is shown: it sets the size rules and the owner, registers close
 * and maximize actions through IWindowOpenInfoAdmin, and hooks Closing and Closed. On Loaded,
 * WindowPositionHelper works out the top-left corner from the position kind, the owner, a popup's
 * placement target or the mouse. It then clamps that corner into the working area of the screen
 * that holds it.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Window = System.Windows.Window;

namespace ElvoTra.Base
{
    /// <summary>
    /// Where and how a window opens; once the window is shown, the same object can close or
    /// maximize it from outside and asks OnTryCloseByWindow before the user closes it.
    /// </summary>
    public class WindowOpenInfo : IWindowOpenInfoAdmin
    {
        /// <summary>
        /// Set by RegisterEvents and cleared on close. IsOpen reports whether these actions are
        /// set.
        /// </summary>
        private Action onCloseDesired;
        private Action onMaximizeWindowDesired;

        /// <summary>
        /// By default a window is centered on its owner.
        /// </summary>
        public WindowOpenInfo()
            : this(WindowOpenPosition.CenterOwner)
        {
        }

        public WindowOpenInfo(WindowOpenPosition aPosition, object aOwnerOrNull = null)
        {
            Position = aPosition;
            OwnerOrNull = aOwnerOrNull;
        }

        public WindowOpenPosition Position { get; set; }
        /// <summary>
        /// The owner, a <see cref="Window"/>; kept as object so that the class loads where WPF isn't.
        /// </summary>
        public object OwnerOrNull { get; set; }
        public bool TopMost { get; set; }
        public bool ShowInTaskBar { get; set; }

        /// <summary>
        /// Asked when the user closes the window; returning false keeps it open.
        /// </summary>
        public Func<bool> OnTryCloseByWindow { get; set; }

        public event Action OnClosed;

        /// <summary>
        /// True from RegisterEvents until UnregisterEvents or ClosedByWindow.
        /// </summary>
        public bool IsOpen => onCloseDesired != null;

        /// <summary>
        /// Does nothing when no window is open with this info.
        /// </summary>
        public void CloseWindow() => onCloseDesired?.Invoke();

        /// <summary>
        /// Does nothing when no window is open with this info.
        /// </summary>
        public void MaximizeWindow() => onMaximizeWindowDesired?.Invoke();

        /// <summary>
        /// Explicit interface members are reached only through an IWindowOpenInfoAdmin reference,
        /// as the property setter uses. Registering again replaces the earlier actions, so the info
        /// follows the last window it was applied to.
        /// </summary>
        void IWindowOpenInfoAdmin.RegisterEvents(Action aOnCloseDesired, Action aOnMaximizeWindowDesired)
        {
            onCloseDesired = aOnCloseDesired;
            onMaximizeWindowDesired = aOnMaximizeWindowDesired;
        }

        void IWindowOpenInfoAdmin.UnregisterEvents()
        {
            onCloseDesired = null;
            onMaximizeWindowDesired = null;
        }

        /// <summary>
        /// The actions are unregistered before OnClosed fires, so its handlers see IsOpen as false
        /// and a CloseWindow call does nothing.
        /// </summary>
        void IWindowOpenInfoAdmin.ClosedByWindow()
        {
            ((IWindowOpenInfoAdmin)this).UnregisterEvents();
            OnClosed?.Invoke();
        }

        /// <summary>
        /// Without an OnTryCloseByWindow handler the close goes ahead.
        /// </summary>
        bool IWindowOpenInfoAdmin.TryCloseByWindow() => OnTryCloseByWindow?.Invoke() ?? true;
    }

    public class WindowOpenInfoAndWindow
    {
        public WindowOpenInfoAndWindow(Window aWindow, WindowOpenInfo aOpenInfo)
        {
            Window = aWindow;
            // A null info becomes a default info, so OpenInfo is never null and the window centers
            // on its owner.
            OpenInfo = aOpenInfo ?? new WindowOpenInfo();
        }

        public Window Window { get; }
        public WindowOpenInfo OpenInfo { get; }
    }

    /// <summary>
    /// Applies a WindowOpenInfo to a window that is about to be shown.
    /// </summary>
    public static class WindowOpenInfoPropertySetter
    {
        /// <summary>
        /// A given width or height is fixed, and any missing dimension is sized to the content. For
        /// example, aWidth 400 with no height sets Width 400 and SizeToContent.Height.
        /// </summary>
        public static void SetWindowPropertiesFromOpenInfo(WindowOpenInfoAndWindow aInfoAndWindow, int? aWidth, int? aHeight)
        {
            var window = aInfoAndWindow.Window;
            var openInfo = aInfoAndWindow.OpenInfo;
            IWindowOpenInfoAdmin admin = openInfo;

            if (aWidth != null)
                window.Width = aWidth.Value;
            if (aHeight != null)
                window.Height = aHeight.Value;
            if (aWidth == null && aHeight == null)
                window.SizeToContent = SizeToContent.WidthAndHeight;
            else if (aWidth == null)
                window.SizeToContent = SizeToContent.Width;
            else if (aHeight == null)
                window.SizeToContent = SizeToContent.Height;

            window.Topmost = openInfo.TopMost;
            window.ShowInTaskbar = openInfo.ShowInTaskBar;
            // The info's owner is used unless it is the window itself. Otherwise an owner already
            // set is kept, and only a window without one gets the active window.
            var owner = openInfo.OwnerOrNull as Window;
            if (owner != null && owner != window)
                window.Owner = owner;
            else if (window.Owner == null)
                WindowHelper.SetOwnerToActiveWindow(window);

            // The close action calls window.Close, which raises Closing, so OnTryCloseByWindow can
            // also stop a CloseWindow call.
            admin.RegisterEvents(() => window.Close(), () => window.WindowState = WindowState.Maximized);
            window.Closing += (s, e) =>
            {
                // The handler is not asked when another handler has already cancelled; a false
                // answer cancels the close.
                if (!e.Cancel && !admin.TryCloseByWindow())
                    e.Cancel = true;
            };
            window.Closed += (s, e) => admin.ClosedByWindow();

            // Maximized needs no position. All other kinds wait for Loaded, when the window's
            // actual size is known.
            if (openInfo.Position == WindowOpenPosition.Maximized)
                window.WindowState = WindowState.Maximized;
            else
                window.Loaded += (s, e) => WindowPositionHelper.AdjustWindowPosition(aInfoAndWindow);
        }
    }

    /// <summary>
    /// Moves a window to the place its open info asks for, kept inside the screen that holds it.
    /// </summary>
    public static class WindowPositionHelper
    {
        public static void AdjustWindowPosition(WindowOpenInfoAndWindow aInfoAndWindow)
        {
            var window = aInfoAndWindow.Window;
            var openInfo = aInfoAndWindow.OpenInfo;
            // Before layout ActualWidth can be 0, so the set Width is used instead. A
            // sized-to-content window has a NaN Width and ends up with 0.
            double width = double.IsNaN(window.ActualWidth) || window.ActualWidth == 0 ? window.Width : window.ActualWidth;
            double height = double.IsNaN(window.ActualHeight) || window.ActualHeight == 0 ? window.Height : window.ActualHeight;
            if (double.IsNaN(width)) width = 0;
            if (double.IsNaN(height)) height = 0;

            // Without a loaded owner, the working area of the primary screen takes the owner's
            // place.
            var owner = openInfo.OwnerOrNull as Window ?? window.Owner;
            Rect ownerRect = owner != null && owner.IsLoaded
                ? new Rect(owner.Left, owner.Top, owner.ActualWidth, owner.ActualHeight)
                : SystemParameters.WorkArea;
            var mouse = getMousePosition();
            // A popup's placement target replaces the owner only for the Owner…Outside kinds; the
            // default case still centers on ownerRect.
            var targetRect = getPlacementTargetRect(openInfo) ?? ownerRect;

            Point topLeft;
            switch (openInfo.Position)
            {
                case WindowOpenPosition.Mouse:
                    topLeft = mouse;
                    break;
                case WindowOpenPosition.MouseCenter:
                    // For example, mouse (800, 600) with a window of 200 × 100 gives (700, 550).
                    topLeft = new Point(mouse.X - width / 2, mouse.Y - height / 2);
                    break;
                case WindowOpenPosition.MouseTopCenter:
                    topLeft = new Point(mouse.X - width / 2, mouse.Y);
                    break;
                case WindowOpenPosition.CenterScreen:
                    var area = SystemParameters.WorkArea;
                    topLeft = new Point(area.Left + (area.Width - width) / 2, area.Top + (area.Height - height) / 2);
                    break;
                // The Outside kinds place the window beside the target without covering it. Here
                // the window's top-left corner sits at the target's bottom-left corner.
                case WindowOpenPosition.OwnerBottomLeftOutside:
                    topLeft = targetRect.BottomLeft;
                    break;
                case WindowOpenPosition.OwnerTopLeftOutside:
                    topLeft = new Point(targetRect.Left, targetRect.Top - height);
                    break;
                case WindowOpenPosition.OwnerTopRightOutside:
                    // Right edges are aligned and the window sits directly above the target.
                    topLeft = new Point(targetRect.Right - width, targetRect.Top - height);
                    break;
                case WindowOpenPosition.OwnerRightCenterOutside:
                    // The window sits to the right of the target and is centered on it vertically.
                    topLeft = new Point(targetRect.Right, targetRect.Top + (targetRect.Height - height) / 2);
                    break;
                case WindowOpenPosition.OwnerRightTopOutside:
                    topLeft = targetRect.TopRight;
                    break;
                case WindowOpenPosition.OwnerRightBottomOutside:
                    topLeft = new Point(targetRect.Right, targetRect.Bottom - height);
                    break;
                case WindowOpenPosition.OwnerLeftCenterOutside:
                    topLeft = new Point(targetRect.Left - width, targetRect.Top + (targetRect.Height - height) / 2);
                    break;
                case WindowOpenPosition.MainScreenLeftEdge:
                    topLeft = new Point(SystemParameters.WorkArea.Left, SystemParameters.WorkArea.Top);
                    break;
                // The property setter maximizes directly and never hooks this method for
                // Maximized, so this case only serves direct calls.
                case WindowOpenPosition.Maximized:
                    window.WindowState = WindowState.Maximized;
                    return;
                // The default, CenterOwner among them, centers the window on the owner or on the
                // work area.
                default:
                    topLeft = new Point(ownerRect.Left + (ownerRect.Width - width) / 2, ownerRect.Top + (ownerRect.Height - height) / 2);
                    break;
            }

            // The screen is chosen by the top-left point. Min keeps the right edge inside, and Max
            // keeps the left edge inside and wins when the window is wider than the screen. For
            // example, on a screen from 0 to 1920, a 400 wide window at X 1700 moves to X 1520.
            var screen = Screen.FromPoint(new System.Drawing.Point((int)topLeft.X, (int)topLeft.Y)).WorkingArea;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = Math.Max(screen.Left, Math.Min(topLeft.X, screen.Right - width));
            window.Top = Math.Max(screen.Top, Math.Min(topLeft.Y, screen.Bottom - height));
        }

        /// <summary>
        /// Shrinks a window that is larger than the working area of its screen and moves it
        /// inside; aCenterInScreen centers a window that had to be moved.
        /// </summary>
        public static void EnsureWindowIsInScreenAndShrinkIfLarger(Window aWindow, bool aCenterInScreen)
        {
            // Only a window in the normal state is resized or moved.
            if (aWindow.WindowState != WindowState.Normal)
                return;
            // The screen is chosen by the window's center.
            var screen = Screen.FromPoint(new System.Drawing.Point((int)(aWindow.Left + aWindow.ActualWidth / 2), (int)(aWindow.Top + aWindow.ActualHeight / 2))).WorkingArea;
            double width = Math.Min(aWindow.ActualWidth, screen.Width);
            double height = Math.Min(aWindow.ActualHeight, screen.Height);
            if (width < aWindow.ActualWidth)
                aWindow.Width = width;
            if (height < aWindow.ActualHeight)
                aWindow.Height = height;
            double left = Math.Max(screen.Left, Math.Min(aWindow.Left, screen.Right - width));
            double top = Math.Max(screen.Top, Math.Min(aWindow.Top, screen.Bottom - height));
            // A window already inside the screen keeps its place. A window that had to move is
            // centered instead of being pushed to the nearest edge.
            if (aCenterInScreen && (left != aWindow.Left || top != aWindow.Top))
            {
                left = screen.Left + (screen.Width - width) / 2;
                top = screen.Top + (screen.Height - height) / 2;
            }
            aWindow.Left = left;
            aWindow.Top = top;
        }

        /// <summary>
        /// PointToScreen needs the target connected to a PresentationSource, so an unloaded or
        /// unconnected target gives null. Only a PopupOpenInfo can have a target.
        /// </summary>
        private static Rect? getPlacementTargetRect(WindowOpenInfo aOpenInfo)
        {
            var target = (aOpenInfo as PopupWindow.PopupOpenInfo)?.PlacementTarget as FrameworkElement;
            if (target == null || !target.IsLoaded || PresentationSource.FromVisual(target) == null)
                return null;
            var topLeft = target.PointToScreen(new Point(0, 0));
            var bottomRight = target.PointToScreen(new Point(target.ActualWidth, target.ActualHeight));
            return new Rect(topLeft, bottomRight);
        }

        private static Point getMousePosition()
        {
            // The position is in screen coordinates.
            var position = Control.MousePosition;
            return new Point(position.X, position.Y);
        }
    }
}
