using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using GarleTro.OWCommandLine;
using GarleTro.WebApp.API;
using GarleTro.WebApp.API.Delegates;
using GarleTro.WebApp.API.DelegateHandlers;
using GarleTro.WebApp.Manifest;
using IxneVia.Client.CommonUtils.Logging;

namespace GarleTro.NormeTra
{
    /// <summary>
    /// Builds the web app's windows from app/manifest.json next to the program: one
    /// InstallerWindowWebView per window, each with a ScriptingObjectMain as its
    /// window.external. The "main" window is built and shown first; all windows share its
    /// control object and so its state machine.
    /// </summary>
    public class WebViewController
    {
        public const string kMainWindowName = "main";
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private readonly IInstallerWindowWebViewDelegate m_Delegate;
        private readonly Options m_Options;
        private readonly IIxneviaInstaller m_Installer;
        private readonly string m_InstallerFolder = AppDomain.CurrentDomain.BaseDirectory;
        private readonly Dictionary<string, AppManifestWindow> m_Windows;
        private ScriptingObjectControlDelegateHandler m_MainController;

        /// <summary>
        /// Throws when the manifest is missing, has no windows or no main window; a main window
        /// the browser control cannot show is handed to the delegate's OnFailedToLoadWebApp.
        /// </summary>
        public WebViewController(IInstallerWindowWebViewDelegate i_Delegate, Options i_Options, IIxneviaInstaller i_Installer)
        {
            m_Delegate = i_Delegate;
            m_Options = i_Options;
            m_Installer = i_Installer;
            m_Windows = new AppManifest(m_InstallerFolder).RetreiveWindows();
            if (m_Windows == null || !m_Windows.ContainsKey(kMainWindowName))
                throw new InvalidOperationException("The app manifest has no main window");

            MainWindow = CreateWindow(kMainWindowName, null);
            if (MainWindow == null)
                m_Delegate.OnFailedToLoadWebApp();
        }

        public InstallerWindowWebView MainWindow { get; private set; }

        public void OpenWindow(string windowName)
        {
            OpenWindow(windowName, null);
        }

        /// <summary>
        /// Opens a window of the manifest; an unknown name is logged and nothing opens.
        /// </summary>
        public void OpenWindow(string windowName, NameValueCollection args)
        {
            if (!m_Windows.ContainsKey(windowName))
            {
                s_Logger.LogError("No window named " + windowName + " in the app manifest");
                return;
            }
            CreateWindow(windowName, args);
        }

        private InstallerWindowWebView CreateWindow(string windowName, NameValueCollection args)
        {
            var window = new InstallerWindowWebView(m_Options, m_Installer, m_Delegate);
            if (window.InitializeWindow(m_Windows[windowName], CreateScriptingObject(window), args))
                return window;

            window.Dispose();
            return null;
        }

        /// <summary>
        /// The window's window.external; its control part shares the first window's state machine.
        /// </summary>
        internal ScriptingObjectMain CreateScriptingObject(InstallerWindowWebView window)
        {
            var controller = new ScriptingObjectControlDelegateHandler(window, window.WebBrowser, m_Installer, m_MainController);
            m_MainController = m_MainController ?? controller;
            var information = new ScriptingObjectInformationDelegateHandler(m_Installer);
            return new ScriptingObjectMain(new ScriptingObjectDelegates
            {
                WindowDelegate = new ScriptingObjectWindowDelegateHandler(window.WebBrowser, window, controller),
                InformationDelegate = information,
                UtilsDelegate = new ScriptingObjectUtilsDelegateHandler(m_InstallerFolder),
                ControlDelegate = controller,
                AnalyticsDelegate = new ScriptingObjectAnalyticsDelegateHandler(m_Installer.Analytics, information)
            });
        }
    }
}
