/*
 * Builds the installer's web-view UI from the command-line Options and runs it as the
 * application's main window. The constructor creates the installer through
 * IxneviaInstallerFactory, then a WebViewController, which calls back into this class as its
 * IInstallerWindowWebViewDelegate to open windows or to report that the web app failed to load.
 * Run must follow construction; it blocks until the main window closes and does nothing when no
 * controller was made.
 */
using GarleTro.OWCommandLine;
using GarleTro.installer_window.web_view;
using System;
using GarleTro.NormeTra;
using System.Windows.Forms;
using System.Web;
using System.Collections.Specialized;
using GarleTro.Enums;
using GarleTro.Installers;
using IxneVia.Client.CommonUtils.Logging;

namespace GarleTro
{
    public class InstallerWindowManager : IInstallerWindowWebViewDelegate
    {
        private WebViewController _webViewController;
        private Options _options;
        private IIxneviaInstaller _ixneviaInstaller;
        private static ILogger _logger = LogHelper.GetLogger();

        public InstallerWindowManager(Options options)
        {
            _options = options;

            // No UI and no installer object are created in these modes, so _ixneviaInstaller stays
            // null and OnFailedToLoadWebApp would throw.
            if (_options.Silent || _options.Offline || _options.Headless)
                return;

            _ixneviaInstaller = IxneviaInstallerFactory.Create(options);

            // The event may arrive on another thread, so the hide is moved onto the window's UI
            // thread with BeginInvoke. With no controller, GetMainWindow returns null and nothing
            // happens.
            _ixneviaInstaller.ShuttingDown += (_, _) =>
            {
                GetMainWindow()?.BeginInvoke(
                    new Action(() => { GetMainWindow().Hide(); }));
            };

            if (InitializeWebViewController())
                return;

            // Controller creation failed: the error analytic is sent and the error box shown.
            // _webViewController stays null, so Run then returns without showing anything.
            _ixneviaInstaller.Analytics.ErrorMessage(eInstallerErrorCode.InstallUnableToLoadWebView);
            StartApplicationErrorMessageBox.Show(null, "Error", null);
        }

        public void Run()
        {
            if (_webViewController != null)
            {
                if (_webViewController.MainWindow == null)
                {
                    _logger.LogError("MainWindow null - a manifest.json issue?");
                    return;
                }

                // Blocks until the main window closes.
                Application.Run(_webViewController.MainWindow);
            }
        }
        private bool InitializeWebViewController()
        {
            try
            {
                _webViewController = new WebViewController(this, _options, _ixneviaInstaller);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to initialize WebViewController", e);
                return false;
            }
            return true;
        }

        public void OpenWindow(string windowName)
        {
            try
            {
                _webViewController.OpenWindow(windowName);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"Failed to open window {windowName}", e);
            }
        }

        public void OpenWindowWithParams(string windowName, string argsString)
        {
            try
            {
                // Arguments arrive as a URL query string, so "a=1&b=2" gives a=1 and b=2. Any
                // exception, including one from a null controller, is logged and not rethrown.
                NameValueCollection args = HttpUtility.ParseQueryString(argsString);
                _webViewController.OpenWindow(windowName, args);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"Failed to open {windowName} with params {argsString}", e);
            }
        }

        public void OnFailedToLoadWebApp()
        {
            _logger.LogError("failed to load web app - fallback to native");
            _ixneviaInstaller.Analytics.ErrorMessage(eInstallerErrorCode.InstallUnableToLoadWebView);
            StartApplicationErrorMessageBox.Show(null, "Error", null);
        }


        public InstallerWindowWebView GetMainWindow()
        {
            if (_webViewController == null)
            {
                return null;
            }
            return _webViewController.MainWindow;
        }
    }
}
