using System;
using System.Linq;
using System.Windows.Forms;
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.OWCommandLine;
using GarleTro.Tagging;
using GarleTro.tagging;

namespace GarleTro
{
    public static class Program
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private static InstallerWindowNativeView s_NativeView;

        /// <summary>
        /// Silent, offline and headless runs go to the native view, which installs with its window
        /// hidden (shown for an offline run that is not silent); the application ends when the view
        /// closes. Every other run goes to the web view.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            s_Logger.LogInfo("Installer started: {0}", string.Join(" ", args));
            Options options = ParseCommandLine(args);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (options.CompleteOfflineInstallation)
            {
                IxneviaInstaller.CompleteOfflineInstallation();
            }
            else if (options.Silent || options.Offline || options.Headless)
            {
                s_NativeView = new InstallerWindowNativeView(options);
                // The view marshals every state change to its window, so the window's handle must
                // exist before the installer starts.
                IntPtr handle = s_NativeView.Handle;
                // Once the client is launched the view closes on its own thread, which ends the run.
                s_NativeView.Installer.ShuttingDown += (sender, e) => s_NativeView.Exit();
                s_NativeView.FormClosed += (sender, e) => Application.ExitThread();
                s_NativeView.StartInstallProcess();
                // An offline run that is not silent shows the window, whose Finish button launches
                // the client; a SYSTEM-account run ends by itself.
                if (!options.Silent && !options.Headless && !options.RunAsSystemAccount)
                    OpenIxneviaInstallerWindow();
                Application.Run();
            }
            else
            {
                new InstallerWindowManager(options).Run();
            }
        }

        /// <summary>
        /// Brings the native view's window up from a silent or offline run, showing any error it kept.
        /// </summary>
        public static void OpenIxneviaInstallerWindow()
        {
            s_NativeView?.BeginInvoke(new Action(() =>
            {
                s_NativeView.ShowInTaskbar = true;
                s_NativeView.WindowState = FormWindowState.Normal;
                s_NativeView.Visible = true;
                s_NativeView.Activate();
                s_NativeView.ShowFromTray();
            }));
        }

        /// <summary>
        /// The first argument is the distribution tag unless it is a switch; the switches fill the
        /// rest of the Options.
        /// </summary>
        public static Options ParseCommandLine(string[] args)
        {
            string[] tagArgs = args.Length > 0 && !args[0].StartsWith("-") ? args.Take(1).ToArray() : new string[0];
            TaggingData taggedData = TagExtract.Extract(tagArgs);
            Options options = Options.Parse(args, taggedData);
            s_Logger.LogInfo("Options: silent={0} headless={1} offline={2} setupPath={3}", options.Silent, options.Headless, options.Offline, options.SetupPath);
            return options;
        }
    }
}
