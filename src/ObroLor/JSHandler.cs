using System;
using System.Runtime.InteropServices;

namespace ObroLor
{
    /// <summary>
    /// The welcome page's window.external: the page calls it when its inner frame has loaded and
    /// when the install buttons may be enabled.
    /// </summary>
    [ComVisible(true)]
    public class JSHandler
    {
        public event EventHandler DoneLoadingInnerFrame;
        public event EventHandler EnableContinueButtonsEvent;

        public void InnerFrameDoneLoading()
        {
            DoneLoadingInnerFrame?.Invoke(this, EventArgs.Empty);
        }

        public void EnableContinueButtons()
        {
            EnableContinueButtonsEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
