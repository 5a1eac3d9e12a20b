/*
 * Shows help topics in a WPF window that hosts a WebBrowser control, and declares the
 * host-application contract and the shared help enums. When the browser loads, the window records
 * its starting bounds and opens the app's home page. Each navigation resolves a topic against
 * either the app's offline base address or the base URI for its help type. After a page loads, the
 * window copies the page title, stores the page's file name as the current topic and refreshes the
 * back/forward flags, which raise PropertyChanged. A window-procedure hook takes topics sent by
 * other processes and browser back/forward commands, while key handlers emulate Windows+arrow
 * snapping using _pinnedSide and _defaultWindowBounds.
 */
namespace HelpServer.EmbeddedHelpBrowser
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.IO;
    using mshtml;
    using System.ComponentModel;
    using System.Windows.Interop;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using System.Diagnostics;

    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Position and size captured once, when the browser loads; Windows+Down restores this
        /// rectangle when the window is pinned to a side.
        /// </summary>
        Rect _defaultWindowBounds;
        bool _canGoBack;
        bool _canGoForward;
        /// <summary>
        /// Schema handed to TryGetPayload when a WM_COPYDATA message arrives.
        /// </summary>
        private const SafeNativeMethods.PredefinedCopyDataSchema HelpSchema = SafeNativeMethods.PredefinedCopyDataSchema.SpotlightHelp;
        /// <summary>
        /// Standard Win32 message numbers and APPCOMMAND values, matched in HookedWinProc.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        private const int WM_APPCOMMAND = 0x0319;
        private const int APPCOMMAND_BROWSER_BACKWARD = 1;
        private const int APPCOMMAND_BROWSER_FORWARD = 2;
        private ImageSource _navOnlineImageSource;

        /// <summary>
        /// Casts Application.Current, so this throws InvalidCastException if the running
        /// application does not implement ISpotlightHelpBrowserApp.
        /// </summary>
        public MainWindow() : this((ISpotlightHelpBrowserApp)Application.Current)
        {
        }

        /// <summary>
        /// Lets a caller supply the host explicitly. App is assigned after InitializeComponent,
        /// which is fine because the handlers that read App run later, on load and on user input.
        /// </summary>
        public MainWindow(ISpotlightHelpBrowserApp app)
        {
            this.InitializeComponent();
            this.App = app;
        }

        public ISpotlightHelpBrowserApp App { get; private set; }

        private void WebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // Taken at load time so that a later Windows+Down can undo a side pin.
            _defaultWindowBounds = new Rect(this.Left, this.Top, this.ActualWidth, this.ActualHeight);

            WpfToNativeWindowHelper.HideScriptErrors(this.webBrowser, true);
            NavigateToHelpTopic(App.HomePage);
        }

        public void NavigateToHelpTopic(string helpTopic)
        {
            // In offline mode the topic is resolved against App.BaseAddress, and otherwise against
            // the base for App.HelpType. Standard relative resolution applies: with a base ending
            // in a slash the topic is appended, and without one the last path segment is replaced.
            // A null or empty topic navigates to the base itself.
            var baseUri = App.IsBrowserOfflineMode ? App.BaseAddress : SpotlightHelpTypeEx.ToBaseUri(App.HelpType);
            this.webBrowser.Navigate(!string.IsNullOrEmpty(helpTopic)
                ? new Uri(baseUri, helpTopic)
                : baseUri);
        }

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // The loaded document is cast to the MSHTML document type so it can be focused and its
            // title read.
            HTMLDocument document = (HTMLDocument)this.webBrowser.Document;
            document.focus();

            this.Title = document.title;
            // Only the last path segment without extension is kept, so a path ending
            // "/topics/setup.htm" yields "setup", with no query or fragment. NavOnlineButton_Click
            // appends this value to the online base.
            this.App.CurrentTopic = Path.GetFileNameWithoutExtension(e.Uri.AbsolutePath);

            // History flags are refreshed after every navigation, and their setters notify
            // listeners so the nav buttons update.
            this.CanGoBack = webBrowser.CanGoBack;
            this.CanGoForward = webBrowser.CanGoForward;
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool CanGoBack
        {
            get { return _canGoBack; }
            set
            {
                _canGoBack = value;
                OnPropertyChanged("CanGoBack");
            }
        }

        public bool CanGoForward
        {
            get { return _canGoForward; }
            set
            {
                _canGoForward = value;
                OnPropertyChanged("CanGoForward");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // If there are no subscribers, nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
        }

        private void NavBackButton_Click(object sender, RoutedEventArgs e)
        {
            DoGoBack();
        }

        /// <summary>
        /// Shared by the back button and APPCOMMAND_BROWSER_BACKWARD. It tests the flag cached at
        /// the last navigation, so GoBack is called only when the browser last reported history.
        /// </summary>
        private void DoGoBack()
        {
            if (CanGoBack)
            {
                this.webBrowser.GoBack();
            }
        }

        private void NavForwardButton_Click(object sender, RoutedEventArgs e)
        {
            DoGoForward();
        }

        private void DoGoForward()
        {
            if (CanGoForward)
            {
                this.webBrowser.GoForward();
            }
        }

        /// <summary>
        /// Builds the bitmap from FaviconUri on first access and caches it, then freezes it when
        /// possible so WPF can skip change tracking and use it across threads.
        /// </summary>
        public ImageSource NavOnlineImageSource
        {
            get
            {
                ImageSource imgSource = _navOnlineImageSource ?? (_navOnlineImageSource = new BitmapImage(this.App.FaviconUri));
                if (!imgSource.IsFrozen && imgSource.CanFreeze)
                {
                    imgSource.Freeze();
                }
                return imgSource;
            }
        }

        private void NavOnlineButton_Click(object sender, RoutedEventArgs e)
        {
            // Plain concatenation with no separator or extension, so the online base string must
            // end where a topic name can follow directly.
            string uriAsString = SpotlightHelpTypeEx.ToBaseUriString(App.HelpType) + App.CurrentTopic;
            // The URL is handed to Process.Start only if it begins with "http" in any case (which
            // also admits https) and contains the help site host. Otherwise the click does
            // nothing.
            if (uriAsString.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) && uriAsString.Contains("helpsite.example"))
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(uriAsString));
            }
        }

        private void NavHomeButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateToHelpTopic(this.App.HomePage);
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // Hooked at SourceInitialized because the native window handle exists from then on.
            WpfToNativeWindowHelper.AddHookWinProc(this, this.HookedWinProc);
        }

        /// <summary>
        /// When a message is consumed, this returns 1 with handled set to true. Every other message
        /// gets handled false and zero, so default processing continues.
        /// </summary>
        private IntPtr HookedWinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            switch (msg)
            {
                case WM_COPYDATA:
                    // Unless the app opts in, WM_COPYDATA passes through untouched. A valid
                    // payload is treated as a topic name and resolved like any other topic.
                    if (this.App.SupportsWMCopyData)
                    {
                        string payload;
                        if (SafeNativeMethods.TryGetPayload(HelpSchema, lParam, out payload))
                        {
                            this.NavigateToHelpTopic(payload);
                            handled = true;
                            return new IntPtr(1);
                        }
                    }
                    break;
                case WM_APPCOMMAND:
                    // App commands other than browser back and forward fall out of the switch and
                    // are left unhandled.
                    switch (SafeNativeMethods.GetAppCommandLParam(lParam))
                    {
                        case APPCOMMAND_BROWSER_BACKWARD:
                            DoGoBack();
                            handled = true;
                            return new IntPtr(1);
                        case APPCOMMAND_BROWSER_FORWARD:
                            DoGoForward();
                            handled = true;
                            return new IntPtr(1);
                    }
                    break;
            }
            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Arrow key that last pinned the window to a screen side, or null when it is not pinned.
        /// Dragging, Windows+Up and a Windows+Down restore all clear it.
        /// </summary>
        private Key? _pinnedSide;

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button is handled, which DragMove requires. A double click toggles
            // maximise, and a single press starts a drag and drops any pin.
            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.ClickCount == 2)
                {
                    WpfToNativeWindowHelper.ToggleMaximise(this);
                }
                else
                {
                    // Dragging Window
                    _pinnedSide = null;
                    this.DragMove();
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// True from a Windows key's PreviewKeyDown until its PreviewKeyUp. Arrow key-ups act only
        /// while it is set.
        /// </summary>
        bool _winDown = false;
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.RWin:
                case Key.LWin:
                    // Windows+Up/Down: Maximize/Minimize Window
                    _winDown = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Window actions fire on the arrow key's release, not its press, and only while a Windows
        /// key is held.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.RWin:
                case Key.LWin:
                    _winDown = false;
                    break;
                case Key.Up:
                    if (_winDown)
                    {
                        // Up maximises only from Normal, and a maximised or minimised window is
                        // left as it is.
                        switch (this.WindowState)
                        {
                            case WindowState.Normal:
                                this._pinnedSide = null;
                                WpfToNativeWindowHelper.ToggleMaximise(this);
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case Key.Down:
                    if (_winDown)
                    {
                        // Down steps back one state at a time. Maximized returns to normal, a
                        // pinned Normal window returns to its load-time bounds, and an unpinned
                        // Normal window minimises.
                        switch (this.WindowState)
                        {
                            case WindowState.Maximized:
                                WpfToNativeWindowHelper.ToggleMaximise(this);
                                break;
                            case WindowState.Minimized:
                                // do nothing/state unchanged
                                break;
                            case WindowState.Normal:
                                if (this._pinnedSide.HasValue)
                                {
                                    this._pinnedSide = null;
                                    WpfToNativeWindowHelper.SetWindowPosition(this, _defaultWindowBounds);
                                }
                                else
                                {
                                    this.WindowState = WindowState.Minimized;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case Key.Left:
                case Key.Right:
                    if (_winDown)
                    {
                        // Windows+Left/Right: Move window to screen side and pin
                        var side = e.Key;
                        // The pressed arrow key itself names the side and is stored as the pin.
                        WpfToNativeWindowHelper.MoveWindowToScreenSide(this, side);
                        this._pinnedSide = side;
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Host-side values the window reads for navigation, the online button, the window hook and the
    /// favicon. CurrentTopic is written after each navigation.
    /// </summary>
    public interface ISpotlightHelpBrowserApp
    {
        string CurrentTopic { get; set; }
        string HomePage { get; }
        bool IsBrowserOfflineMode { get; }
        Uri BaseAddress { get; }
        SpotlightHelpType HelpType { get; }
        bool SupportsWMCopyData { get; }
        Uri FaviconUri { get; }

    }
}

namespace HelpServer
{
    public delegate System.Threading.Tasks.Task<bool> ProcessDelegate(SimpleHttpServer.ServerRequestContext context);

    public enum SpotlightHelpOfflineMode
    {
        OfflineOnly,
        OfflineRetryOnlineOn404,
        Online,
    }

    /// <summary>
    /// Values are implicitly numbered from 0 (SiteHelp) to 3 (PDF). HelpType is passed to
    /// SpotlightHelpTypeEx to obtain the online base address.
    /// </summary>
    public enum SpotlightHelpType : int
    {
        SiteHelp,
        BalloonHelp,
        WWW,
        PDF,
    };
}
