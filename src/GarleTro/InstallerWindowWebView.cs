/*
 * Holds the form's component container and builds its layout: a borderless form hosting a
 * WebBrowserExtended with drop, context menu, shortcuts and scrollbars turned off, plus a Resize
 * handler; Dispose releases the container before base disposal.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.UI.Controls;
using GarleTro.NormeTra;
using GarleTro.WebApp.Manifest;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarleTro
{
    public partial class InstallerWindowWebView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallerWindowWebView));
            this._webBrowser = new WebBrowserExtended();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this._webBrowser.AllowWebBrowserDrop = false;
            this._webBrowser.IsWebBrowserContextMenuEnabled = false;
            this._webBrowser.Location = new System.Drawing.Point(28, 24);
            this._webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this._webBrowser.Name = "webBrowser";
            this._webBrowser.ScriptErrorsSuppressed = true;
            this._webBrowser.ScrollBarsEnabled = false;
            this._webBrowser.Size = new System.Drawing.Size(500, 284);
            this._webBrowser.TabIndex = 0;
            this._webBrowser.WebBrowserShortcutsEnabled = false;
            // 
            // InstallerWindowWebView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 330);
            this.Controls.Add(this._webBrowser);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "InstallerWindowWebView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Ixnevia Installer";
            this.Resize += new System.EventHandler(this.InstallerWindowWebView_Resize);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
