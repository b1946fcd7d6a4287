using System;
using System.Diagnostics;
using System.Windows.Forms;
using GarleTro;
using GarleTro.Enums;

namespace ObroLor
{
    /// <summary>
    /// The native view's error and question windows. Each error shown is reported to analytics.
    /// </summary>
    public static class MessageBoxWindowNative
    {
        /// <summary>
        /// Shows the error; for a question (already installed, exit before the end) true means the
        /// user chose to go on, for the others true once the user has read it.
        /// </summary>
        public static bool OpenErrorWindow(eInstallerErrorCode code, IxneviaInstaller installer)
        {
            installer?.Analytics.ErrorMessage(code, installer.InstallerState.ToString());
            bool question = code == eInstallerErrorCode.IxneviaAlreadyInstalledError || code == eInstallerErrorCode.ExitBeforeInstallationCompletedError;
            DialogResult result = MessageBox.Show(Text(code), Common.windgarleTro_WindowTitle,
                question ? MessageBoxButtons.YesNo : MessageBoxButtons.OK,
                question ? MessageBoxIcon.Question : MessageBoxIcon.Error);
            return !question || result == DialogResult.Yes;
        }

        /// <summary>
        /// Shows the error from the parent's UI thread without waiting for the user.
        /// </summary>
        public static void OpenErrorWindowAsync(eInstallerErrorCode code, Control parent, IxneviaInstaller installer)
        {
            parent.BeginInvoke(new Action(() => OpenErrorWindow(code, installer)));
        }

        /// <summary>
        /// Tells the user the running client will be closed, then closes it.
        /// </summary>
        public static void OpenCloseIxneviaMessage_OMT(ref Process process)
        {
            MessageBox.Show("Ixnevia is running. It will be closed so that the installation can go on.",
                Common.windgarleTro_WindowTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            try
            {
                if (!process.CloseMainWindow() || !process.WaitForExit(5000))
                    process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static string Text(eInstallerErrorCode code)
        {
            switch (code)
            {
                case eInstallerErrorCode.ServerConnectionError:
                    return "The installer could not reach the Ixnevia servers. Please check your connection and try again.";
                case eInstallerErrorCode.NoInternetConnection:
                    return "There is no internet connection. Please connect and try again.";
                case eInstallerErrorCode.DotNetPrerequisitesError:
                    return "Ixnevia needs the Microsoft .NET Framework 4.8, which will be installed now.";
                case eInstallerErrorCode.LocalAppDataWritePermissionsError:
                    return "The installer cannot write to your local application data folder.";
                case eInstallerErrorCode.IxneviaAlreadyInstalledError:
                    return "This version of Ixnevia or a newer one is already installed. Install anyway?";
                case eInstallerErrorCode.ExitBeforeInstallationCompletedError:
                    return "Ixnevia is not installed yet. Are you sure you want to exit?";
                default:
                    return "The installation failed. Please try again.";
            }
        }
    }
}
