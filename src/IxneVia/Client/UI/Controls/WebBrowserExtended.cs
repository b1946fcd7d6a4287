/*
 * Adds a NavigateError event to the WinForms WebBrowser by connecting a COM event sink to the
 * browser's DWebBrowserEvents2 connection point. When the control makes its sink, a cookie ties an
 * EventSink to the ActiveX instance. The sink turns each native call into event args, raises the
 * event through the control, and passes the handler's Cancel back to the browser. A second class
 * replaces documents loaded from res: URLs with a blank page.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IxneVia.Client.UI.Controls
{
    /// <summary>
    /// The WinForms web browser with the NavigateError event the plain control lacks, taken from
    /// the browser's DWebBrowserEvents2 sink.
    /// </summary>
    public class WebBrowserExtended : WebBrowser
    {
        /// <summary>
        /// Holds the connection made in CreateSink, and is null when none is connected.
        /// </summary>
        private AxHost.ConnectionPointCookie m_Cookie;

        public event EventHandler<WebBrowserNavigateErrorEventArgs> NavigateError;

        protected override void CreateSink()
        {
            // The base sink is made first, so the control's own events work even if the extra
            // connection fails.
            base.CreateSink();
            try
            {
                m_Cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new EventSink(this), typeof(DWebBrowserEvents2));
            }
            catch (Exception)
            {
                // Without the sink navigation errors are only not reported.
            }
        }

        protected override void DetachSink()
        {
            // Disconnects before the base detaches its sink. The null check covers a CreateSink
            // that failed.
            m_Cookie?.Disconnect();
            m_Cookie = null;
            base.DetachSink();
        }

        internal void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            NavigateError?.Invoke(this, e);
        }

        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
        internal interface DWebBrowserEvents2
        {
            /// <summary>
            /// The browser calls this member by dispatch id, so the id, not the method name, is
            /// what ties the call to this method.
            /// </summary>
            [DispId(271)]
            void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);
        }

        [ClassInterface(ClassInterfaceType.None)]
        private class EventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly WebBrowserExtended m_Browser;

            public EventSink(WebBrowserExtended browser)
            {
                m_Browser = browser;
            }

            /// <summary>
            /// COM passes these values as objects. A URL or frame that is not a string becomes
            /// null, and a status code that is not an int becomes 0.
            /// </summary>
            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                var e = new WebBrowserNavigateErrorEventArgs
                {
                    Url = url as string,
                    Frame = frame as string,
                    StatusCode = statusCode is int ? (int)statusCode : 0
                };
                m_Browser.OnNavigateError(e);
                // Writing through the ref parameter tells the browser whether to cancel. It stays
                // false unless a handler sets Cancel.
                cancel = e.Cancel;
            }
        }
    }

    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        public string Url { get; set; }
        public string Frame { get; set; }
        public int StatusCode { get; set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Once started, keeps the browser's own error page out of sight: its document is replaced by
    /// an empty one whenever it shows.
    /// </summary>
    public class WebbrowserControlErrorHidingPatch
    {
        private readonly WebBrowser m_Browser;
        private bool m_Started;

        public WebbrowserControlErrorHidingPatch(WebBrowser browser)
        {
            m_Browser = browser;
        }

        public void Start()
        {
            // A second Start would attach another handler, and the flag keeps the handler count at
            // one.
            if (m_Started)
                return;
            m_Started = true;
            m_Browser.DocumentCompleted += (sender, e) =>
            {
                // Setting DocumentText loads a new document whose URL is not a res: one. Its
                // DocumentCompleted therefore does not trigger another replacement.
                if (e.Url != null && e.Url.Scheme == "res")
                    m_Browser.DocumentText = "<html><body></body></html>";
            };
        }
    }
}
