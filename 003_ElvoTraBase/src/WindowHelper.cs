/*
 * Finds the window the user is working in, makes it the owner of new windows, raises a window
 * above other programs' windows and edits a window's native style bits through user32 calls. The
 * owner and handle helpers all build on GetActiveWindow. Every style helper goes through
 * changeStyleWhenHandleExists, which reads the style word, changes it and writes it back.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace ElvoTra.Base
{
    /// <summary>
    /// Window ownership, activation and title bar buttons; the title bar changes go through the
    /// window style bits and need the window handle, so they wait for SourceInitialized.
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>
        /// Indexes for GetWindowLong/SetWindowLong that choose either the normal style word or the
        /// extended style word.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        /// <summary>
        /// Bit flags: the WS_ values belong in the GWL_STYLE word and the WS_EX_ values in the
        /// GWL_EXSTYLE word.
        /// </summary>
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_SYSMENU = 0x80000;
        private const int WS_EX_TRANSPARENT = 0x20;
        private const int WS_EX_LAYERED = 0x80000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Returns the application window that has IsActive set. When none is active, it returns
        /// the main window if that is visible, otherwise null.
        /// </summary>
        public static Window GetActiveWindow()
        {
            if (Application.Current == null)
                return null;
            var windows = Application.Current.Windows.OfType<Window>();
            return windows.FirstOrDefault(x => x.IsActive) ?? (Application.Current.MainWindow?.IsVisible == true ? Application.Current.MainWindow : null);
        }

        public static IntPtr? GetActiveWindowHandle()
        {
            var window = GetActiveWindow();
            // Null only when there is no window. A window without a native window yet gives
            // IntPtr.Zero instead.
            return window == null ? (IntPtr?)null : new WindowInteropHelper(window).Handle;
        }

        /// <summary>
        /// A window can't own itself, so the active window is only taken when it is another one.
        /// </summary>
        public static void SetOwnerToActiveWindow(Window aWindow)
        {
            var activeWindow = GetActiveWindow();
            // WPF throws when Owner is set to the window itself or to a window that has never been
            // shown, so both cases are skipped and the owner stays unset.
            if (activeWindow != null && activeWindow != aWindow && activeWindow.IsLoaded)
                aWindow.Owner = activeWindow;
        }

        public static void SetOwnerToMainWindow(Window aWindow)
        {
            var mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null && mainWindow != aWindow && mainWindow.IsLoaded)
                aWindow.Owner = mainWindow;
        }

        /// <summary>
        /// An explicit owner wins; otherwise the active window is used, which may be null.
        /// </summary>
        public static Window GetOwnerForSaveLoadFileDialog(Window aOwnerOrNull) => aOwnerOrNull ?? GetActiveWindow();

        public static void BringWindowToFrontAndActivate(Window aWindow)
        {
            // A minimized window is restored first so that the steps below raise a visible window.
            if (aWindow.WindowState == WindowState.Minimized)
                aWindow.WindowState = WindowState.Normal;
            aWindow.Show();
            aWindow.Activate();
            // Toggling Topmost lifts the window above other programs' windows.
            aWindow.Topmost = true;
            aWindow.Topmost = false;
            // The native handle exists here because Show has created it.
            SetForegroundWindow(new WindowInteropHelper(aWindow).Handle);
            aWindow.Focus();
        }

        public static void HideMinimizeButton(Window aWindow) => changeStyleWhenHandleExists(aWindow, GWL_STYLE, style => style & ~WS_MINIMIZEBOX);

        public static void HideAllWindowButtons(Window aWindow) => changeStyleWhenHandleExists(aWindow, GWL_STYLE, style => style & ~WS_SYSMENU);

        public static void MakeWindowTransparentForMouseAndDragOver(Window aWindow) => changeStyleWhenHandleExists(aWindow, GWL_EXSTYLE, style => style | WS_EX_TRANSPARENT | WS_EX_LAYERED);

        /// <summary>
        /// Alt+F4 arrives as Key.System with SystemKey F4, and marking it handled in the preview
        /// stage stops the close. Other ways of closing still work.
        /// </summary>
        public static void DisableAltF4(Window aWindow)
        {
            aWindow.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.System && e.SystemKey == Key.F4)
                    e.Handled = true;
            };
        }

        /// <summary>
        /// Passes the current bits through aChange and writes the result back, so the other bits
        /// are kept; for example style &amp; ~WS_MINIMIZEBOX clears only 0x20000. Without a handle
        /// yet, the change waits for SourceInitialized.
        /// </summary>
        private static void changeStyleWhenHandleExists(Window aWindow, int aIndex, Func<int, int> aChange)
        {
            Action change = () =>
            {
                // The handle is read again inside the action because it was still zero when the
                // SourceInitialized handler was attached.
                var handle = new WindowInteropHelper(aWindow).Handle;
                SetWindowLong(handle, aIndex, aChange(GetWindowLong(handle, aIndex)));
            };
            if (new WindowInteropHelper(aWindow).Handle != IntPtr.Zero)
                change();
            else
                aWindow.SourceInitialized += (s, e) => change();
        }
    }
}
