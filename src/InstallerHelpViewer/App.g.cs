#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using HelpServer;
using HelpServer.EmbeddedHelpBrowser;
using Microsoft.Win32;

namespace InstallerHelpViewer {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application, ISpotlightHelpBrowserApp {
        
        private HelpServer.SpotlightHelpServer _helpServer;
        private bool _contentLoaded;

        public bool IsBrowserOfflineMode { get; private set; }

        public bool SupportsWMCopyData { get { return true; } }

        public string HomePage { get; private set; }

        public Uri BaseAddress {
            get {
                return IsBrowserOfflineMode
                    ? _helpServer.BaseAddress
                    : SpotlightHelpTypeEx.ToBaseUri(SpotlightHelpType.WWW);
            }
        }

        public SpotlightHelpType HelpType {
            get {
                return IsBrowserOfflineMode ? _helpServer.HelpType : SpotlightHelpType.SiteHelp;
            }
        }

        public string CurrentTopic { get; set; }

        public Uri FaviconUri {
            get {
                return new Uri(IsBrowserOfflineMode ? BaseAddress : SpotlightHelpTypeEx.ToBaseUri(HelpType), "images/favicon.ico");
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e) {
            Assembly assembly = typeof(App).Assembly;

            foreach (string library in new[] { "NLog" }) {
                var libraryID = new ResourceID(library, "dll", ResourceID.DllIncludes);
                string libraryPath = Path.Combine(Path.GetDirectoryName(assembly.Location), libraryID.FileName);
                if (!File.Exists(libraryPath)) {
                    assembly.CopyResourceToFile(libraryID, libraryPath);
                }
            }

            string emulationKey = Path.Combine("Software", "Microsoft", "Internet Explorer", "Main", "FeatureControl", "FEATURE_BROWSER_EMULATION");
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32)) {
                using (RegistryKey key = baseKey.CreateSubKey(emulationKey, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
                    if (key != null) {
                        key.SetValue(Path.GetFileName(assembly.Location), 9000, RegistryValueKind.DWord);
                    }
                }
            }

            var args = new List<string>(e.Args ?? new string[0]);
            string archivePath;
            string rootPath;

            Assembly.GetExecutingAssembly().CopyResourceToAppfolder(new ResourceID("InstallerHelp", "zip"), "InstallerHelp.zip");

            if (args.Count >= 3) {
                archivePath = args[0];
                rootPath = args[1];
                HomePage = args[2];
                IsBrowserOfflineMode = true;
            } else if (args.Count == 2) {
                archivePath = null;
                rootPath = args[0];
                HomePage = args[1];
                IsBrowserOfflineMode = true;
            } else if (args.Count == 1) {
                archivePath = null;
                rootPath = args[0];
                HomePage = "";
                IsBrowserOfflineMode = true;
            } else {
                string appFolder = Assembly.GetExecutingAssembly().GetAppfolder();
                rootPath = string.IsNullOrEmpty(appFolder) ? Environment.CurrentDirectory : appFolder;
                HomePage = "enterprise_welcome";
                string archive = Path.Combine(rootPath, "InstallerHelp.zip");
                if (File.Exists(archive)) {
                    archivePath = archive;
                    IsBrowserOfflineMode = true;
                } else {
                    archivePath = null;
                    IsBrowserOfflineMode = false;
                }
            }

            CurrentTopic = HomePage;

            if (IsBrowserOfflineMode) {
                try {
                    if (!Directory.Exists(rootPath)) {
                        Directory.CreateDirectory(rootPath);
                    }
                    _helpServer = new HelpServer.SpotlightHelpServer(SpotlightHelpType.SiteHelp, rootPath, archivePath, SpotlightHelpOfflineMode.OfflineRetryOnlineOn404, 40417, null);
                } catch (Exception) {
                    IsBrowserOfflineMode = false;
                }
            }
        }

        protected override void OnExit(ExitEventArgs e) {
            base.OnExit(e);
            try {
                _helpServer?.Dispose();
            } catch (Exception) {
                e.ApplicationExitCode = 1;
            }
            _helpServer = null;
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\App.xaml"
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main() {
            InstallerHelpViewer.App app = new InstallerHelpViewer.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591
