/*
 * Builds an options panel with controls at fixed pixel positions: a target-folder text box with a
 * browse button, and four check boxes. Each option is a read/write property that goes straight to
 * its control, so a reader always gets what the user last entered. The owning form is kept for two
 * uses. It parents the folder dialog, and when it is an InstallerWindowNativeView it supplies the
 * installer's default path. Public skin and DPI methods change fonts, sizes and background after
 * construction.
 */
using System.Drawing;
using System.Windows.Forms;
using GarleTro;

namespace ObroLor
{
    /// <summary>
    /// The native view's options: the target folder (with a browse button), a desktop shortcut,
    /// starting with Windows, launching when finished and a clean install.
    /// </summary>
    public class OptionsPage : Panel
    {
        private readonly Form m_Owner;
        private readonly Label m_lblTargetPath = new Label { Text = "Install to:", AutoSize = true, Location = new Point(24, 24), BackColor = Color.Transparent };
        private readonly TextBox m_txtTargetPath = new TextBox { Location = new Point(24, 48), Width = 330 };
        /// <summary>
        /// Sits 2 px above the text box so the two line up; the text box ends at x 354, leaving a
        /// 10 px gap before the button.
        /// </summary>
        private readonly Button m_btnBrowse = new Button { Location = new Point(364, 46), Width = 90 };
        /// <summary>
        /// Check boxes are spaced 26 px apart from top 90; only the clean install starts unchecked.
        /// </summary>
        private readonly CheckBox m_chkDesktopShortcut = NewCheckBox("Create a desktop shortcut", 90, true);
        private readonly CheckBox m_chkStartWithWindows = NewCheckBox("Start Ixnevia when Windows starts", 116, true);
        private readonly CheckBox m_chkLaunchWhenFinished = NewCheckBox("Launch Ixnevia when the installation finishes", 142, true);
        private readonly CheckBox m_chkCleanInstall = NewCheckBox("Clean install (remove previous settings)", 168, false);

        public OptionsPage(Form owner)
        {
            m_Owner = owner;
            BackgroundImageLayout = ImageLayout.Stretch;
            Controls.AddRange(new Control[] { m_lblTargetPath, m_txtTargetPath, m_btnBrowse, m_chkDesktopShortcut,
                                              m_chkStartWithWindows, m_chkLaunchWhenFinished, m_chkCleanInstall });
            // The dialog's result comes back through TargetPath, so the text box and the property
            // stay the same value.
            m_btnBrowse.Click += (sender, e) => browse();
        }

        public string TargetPath
        {
            get { return m_txtTargetPath.Text; }
            set { m_txtTargetPath.Text = value; }
        }

        public bool ShouldCreateDesktopShortcut
        {
            get { return m_chkDesktopShortcut.Checked; }
            set { m_chkDesktopShortcut.Checked = value; }
        }

        public bool ShouldLaunchWhenWindowsStarts
        {
            get { return m_chkStartWithWindows.Checked; }
            set { m_chkStartWithWindows.Checked = value; }
        }

        public bool ShouldLaunchWhenInstallationFinished
        {
            get { return m_chkLaunchWhenFinished.Checked; }
            set { m_chkLaunchWhenFinished.Checked = value; }
        }

        public bool ShouldCleanBeforeInstallation
        {
            get { return m_chkCleanInstall.Checked; }
            set { m_chkCleanInstall.Checked = value; }
        }

        public void SetBrowseButtonText(string text)
        {
            m_btnBrowse.Text = text;
        }

        /// <summary>
        /// The target folder starts as the installer's default: the existing install, else
        /// Program Files.
        /// </summary>
        public void initIxneviaTargetPath()
        {
            // `as` gives null for any other owner form, and then the text box keeps whatever it
            // already held.
            InstallerWindowNativeView view = m_Owner as InstallerWindowNativeView;
            if (view != null && view.Installer != null)
                TargetPath = view.Installer.DefaultInstallLocation;
        }

        public void applyInstallerSkin()
        {
            // Setting Font explicitly on these two stops them inheriting the page's font, so a
            // later page font change such as fixDPIIssues2 no longer reaches them; calling this
            // after that change carries the smaller size over.
            m_txtTargetPath.Font = m_btnBrowse.Font = Font;
        }

        /// <summary>
        /// At a DPI other than 96 the options' text wraps to fit instead of growing.
        /// </summary>
        public void fixDPIIssues()
        {
            foreach (Control control in Controls)
            {
                // The cap is computed from the current Width, so this needs the page's final
                // width: a 500 px page caps each auto-sized check box at 452 px, mirroring the 24
                // px left margin on the right, and a height of 0 leaves height unlimited so long
                // text wraps.
                if (control is CheckBox)
                    control.MaximumSize = new Size(Width - 48, 0);
            }
        }

        /// <summary>
        /// At a DPI other than 96 the page's text is made 2 points smaller, as the main buttons are.
        /// </summary>
        public void fixDPIIssues2()
        {
            // Each call takes 2 more points off, e.g. 9 pt becomes 7 pt, then 5 pt; the check
            // boxes and label follow because they set no font of their own.
            Font = new Font(Font.FontFamily, Font.Size - 2F);
        }

        public void initWhiteOptionsScreen()
        {
            // Drops the stretched background image so the white color shows.
            BackgroundImage = null;
            BackColor = Color.White;
        }

        private void browse()
        {
            // The dialog opens at the current path and is disposed on leaving; Cancel or closing
            // leaves TargetPath untouched.
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = TargetPath })
            {
                if (dialog.ShowDialog(m_Owner) == DialogResult.OK)
                    TargetPath = dialog.SelectedPath;
            }
        }

        private static CheckBox NewCheckBox(string text, int top, bool isChecked)
        {
            // AutoSize lets each check box widen to its text until fixDPIIssues sets a maximum
            // width; the transparent back color lets the page background show through.
            return new CheckBox { Text = text, Checked = isChecked, AutoSize = true, Location = new Point(24, top), BackColor = Color.Transparent };
        }
    }
}
