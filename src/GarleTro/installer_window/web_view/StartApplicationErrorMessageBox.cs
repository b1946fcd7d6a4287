/*
 * Shows a fixed-size error dialog with a message, an OK button and two links. The static Show
 * creates the dialog, shows it modally and disposes of it in one call.
 */
using System;
using System.Windows.Forms;

namespace GarleTro.installer_window.web_view
{
    public partial class StartApplicationErrorMessageBox : Form
    {
        private const string kDefaultSupportArticle = "https://support.vendor.example/troubleshooting";
        private const string kIxneviaDiscord = "https://community.vendor.example/invite";

        /// <summary>
        /// Replaced in the constructor only by a non-empty support link.
        /// </summary>
        private string _ixneviaSupportSite = kDefaultSupportArticle;

        public static void Show(IWin32Window parent, string title = null, string description = null)
        {
            // An empty support link keeps the default article; a null title or description keeps
            // the designer text.
            using (StartApplicationErrorMessageBox errorMessageBox = new StartApplicationErrorMessageBox(title, description, ""))
            {
                if (parent != null)
                {
                    errorMessageBox.ShowDialog(parent);
                }
                else
                {
                    errorMessageBox.ShowDialog();
                }
            }
        }

        public StartApplicationErrorMessageBox()
        {
            InitializeComponent();
        }

        public StartApplicationErrorMessageBox(string cpation, string message, string supportLink = "")
        {
            InitializeComponent();

            if (!String.IsNullOrEmpty(supportLink))
            {
                _ixneviaSupportSite = supportLink;
            }

            // Null keeps the designer text, while an empty string is applied as is.
            Text = cpation ?? Text;
            labelErrorMessage.Text = message ?? labelErrorMessage.Text;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void IxneviaSupportLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenLink(_ixneviaSupportSite);
        }

        private void DiscordLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenLink(kIxneviaDiscord);
        }

        private void OpenLink(string url)
        {
            try
            {
                // Failures to open the link are ignored, so the dialog stays usable.
                System.Diagnostics.Process.Start(url);
            }
            catch { }
        }
    }
}
