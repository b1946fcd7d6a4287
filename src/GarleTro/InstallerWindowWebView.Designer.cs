using GarleTro.OWCommandLine;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.UI.Controls;
using GarleTro.NormeTra;
using GarleTro.WebApp.Manifest;
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace GarleTro
{
    partial class InstallerWindowWebView : InstallerWindowBase
    { 
        private IInstallerWindowWebViewDelegate _delegate;
        private WebBrowserExtended _webBrowser;
        private AppManifestWindow _properties;
        private object _scriptingObject;
         private WebbrowserControlErrorHidingPatch _webbrowserErrHidingPatch;
        private bool _failedToLoadWebApp;

        public WebBrowser WebBrowser
        {
            get { return _webBrowser; }
        }

        public IInstallerWindowWebViewDelegate Delegate
        {
            get { return _delegate; }
        }

        public InstallerWindowWebView(
            Options options,
            IIxneviaInstaller ixneviaInstaller,
            IInstallerWindowWebViewDelegate i_Delegate)
            : base(options, ixneviaInstaller, new WindowSettings {AllowDraggingOutsideScreen = true})
        {
            _delegate = i_Delegate;
            _logger.LogInfo("Initializing Web Installer Window");
            this.InitializeComponent();
            _webBrowser.NavigateError +=
                webBrowser_NavigateError;
            _webBrowser.DocumentCompleted +=
                new WebBrowserDocumentCompletedEventHandler(this.webBrowserControl_DocumentCompleted);

            _webbrowserErrHidingPatch = new WebbrowserControlErrorHidingPatch(_webBrowser);

            _webBrowser.DocumentTitleChanged += webBrowser_DocumentTitleChanged;
            this.Text = (options?.TaggedData?.AppName ?? "Ixnevia") + " Installer";
        }

        public bool InitializeWindow(
            AppManifestWindow windowOptions,
            object scriptingObject,
            NameValueCollection urlParams = null)
        {
            _properties = windowOptions;
            _scriptingObject = scriptingObject;
            _ixneviaInstaller.Analytics.WebBrowserInit(_webBrowser.Version.ToString());
            if (_webBrowser.Version.Major < 11)
            {
                _logger.LogError(
                    $"WebBrowser control version: {_webBrowser.Version} is not supported");
                return false;
            }

            this.SetWindowStyles(windowOptions);

            _webBrowser.ObjectForScripting = _scriptingObject;
            _webBrowser.ScriptErrorsSuppressed = !_options.ShowScriptErrors;
            _webBrowser.Visible = false;
            _webBrowser.Navigate(this.SetWindowOpenUrl(windowOptions, urlParams));
            return true;
        }

        protected override void SetVisibleCore(bool value)
        {
            // https://stackoverflow.com/questions/1089123/c-sharp-hide-form-on-startup
            if (!this.IsHandleCreated)
            {
                value = false;
                this.CreateHandle();
            }
            base.SetVisibleCore(value);
        }

        private void SetWindowStyles(AppManifestWindow windowInfo)
        {
            Visible = false;

            try
            {
                if (!string.IsNullOrEmpty(windowInfo.TransparencyKey))
                {
                    TransparencyKey = ColorTranslator.FromHtml(windowInfo.TransparencyKey);
                    BackColor = TransparencyKey;
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("failed to set background", e);
                //bgroung staying white is an acceptable scenario. not
                // blocking the installation
            }

            try
            {
                Width = windowInfo.Size.Width;
                Height = windowInfo.Size.Height;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("couldn't set width/height based on manifest", e);
                //unable to determine window size based on appmanifest. for now continue
                //with current size and handle this later       
            }

            CenterToScreen();
            DisableMaximizeBox();

            if (!string.IsNullOrEmpty(windowInfo.IconFile))
            {
                try
                {
                    Icon = new Icon(windowInfo.IconFile);
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx("", e);
                    // failing to load icon is not a reason to block the installation
                }
            }

            ShowInTaskbar = windowInfo.ShowInTaskBar;
        }

        private string SetWindowOpenUrl(AppManifestWindow windowInfo, NameValueCollection urlParams)
        {
            var url = windowInfo.IndexFile;

            if (urlParams == null)
                return url;

            return $"{windowInfo.IndexFile}?{urlParams}";
        }

        private void SetWebBrowserPosition()
        {
            if (_webBrowser == null)
            {
                return;
            }

            _webBrowser.Left = 0;
            _webBrowser.Top = 0;
            _webBrowser.Width = Width;
            _webBrowser.Height = Height;
        }

        private void InstallerWindowWebView_Resize(object sender, EventArgs e)
        {
            SetWebBrowserPosition();
        }

        private void webBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            if (_webBrowser.DocumentTitle == "CMP")
                Text = _webBrowser.DocumentTitle;
        }

        private void webBrowserControl_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // A modal window is already showing when the page completes a second time (frames, or
            // a new navigation).
            if (_failedToLoadWebApp || (_properties.IsModal && Visible))
            {
                return;
            }
            
            if (_properties.IsModal)
            {
                _webBrowser.Visible = true;
                StartPosition = FormStartPosition.CenterParent;
                ShowDialog(_delegate.GetMainWindow());
            }
            else
            {                
                Show();
                _webBrowser.Visible = true;
            }
        }

        private void webBrowser_NavigateError(
            object sender,
            WebBrowserNavigateErrorEventArgs e)
        {
            //load event fires twice, but errors only on one of the loads and when http fails
            if (!String.IsNullOrEmpty(e.Frame))
            {
                _logger.LogWarning($"navigation error: {e.Url}, status: {e.StatusCode}");
                return;
            }

            //hide the ie generated error page when error occurs after window is visible
            if (Visible)
            {
                _webbrowserErrHidingPatch.Start();
                e.Cancel = true;
                _logger.LogError("Navigate Error: " + e.Url);
                return;
            }

            Hide();
            _webBrowser.Visible = false;
            _logger.LogError("failed to load app - navigation error: ");

            if (_delegate == null)
            {
                return;
            }

            _delegate.OnFailedToLoadWebApp();
            _failedToLoadWebApp = true;
        }

        private static ILogger _logger = LogHelper.GetLogger();
    }
}
