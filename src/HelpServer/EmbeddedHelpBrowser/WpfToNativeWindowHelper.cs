namespace HelpServer.EmbeddedHelpBrowser
{
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;

    /// <summary>
    /// Window handling that a window without a native title bar does itself.
    /// </summary>
    internal static class WpfToNativeWindowHelper
    {
        /// <summary>
        /// Sets the Silent property of the browser's ActiveX control, which shows no dialog for a
        /// page's script errors.
        /// </summary>
        public static void HideScriptErrors(WebBrowser webBrowser, bool hide)
        {
            FieldInfo field = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            object activeX = field?.GetValue(webBrowser);
            activeX?.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, activeX, new object[] { hide });
        }

        public static void AddHookWinProc(Window window, HwndSourceHook hook)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(hook);
        }

        public static void ToggleMaximise(Window window)
        {
            window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        public static void SetWindowPosition(Window window, Rect bounds)
        {
            window.Left = bounds.Left;
            window.Top = bounds.Top;
            window.Width = bounds.Width;
            window.Height = bounds.Height;
        }

        /// <summary>
        /// Key.Left or Key.Right: the window fills that half of the screen's work area.
        /// </summary>
        public static void MoveWindowToScreenSide(Window window, Key side)
        {
            Rect area = SystemParameters.WorkArea;
            window.WindowState = WindowState.Normal;
            SetWindowPosition(window, new Rect(side == Key.Left ? area.Left : area.Left + area.Width / 2, area.Top, area.Width / 2, area.Height));
        }
    }
}
