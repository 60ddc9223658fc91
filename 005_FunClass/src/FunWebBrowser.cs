using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace FunClass
{
    /// <summary>The address a FunWebBrowser is about to open; Cancel stops it.</summary>
    public class WebBrowserExtendedNavigatingEventArgs : CancelEventArgs
    {
        public WebBrowserExtendedNavigatingEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }

    /// <summary>
    /// A WebBrowser that tells, with the address, before it navigates (BeforeNavigate) and before
    /// a page opens a new window (BeforeNewWindow). Both pass a WebBrowserExtendedNavigatingEventArgs.
    /// </summary>
    public class FunWebBrowser : WebBrowser
    {
        private AxHost.ConnectionPointCookie cookie;

        public event EventHandler BeforeNewWindow;
        public event EventHandler BeforeNavigate;

        protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
        {
            WebBrowserExtendedNavigatingEventArgs args = new WebBrowserExtendedNavigatingEventArgs(e.Url == null ? null : e.Url.ToString());
            if (BeforeNavigate != null)
            {
                BeforeNavigate(this, args);
            }
            e.Cancel = args.Cancel;
            base.OnNavigating(e);
        }

        /// <summary>The new window's address comes only with the browser's NewWindow3 event.</summary>
        protected override void CreateSink()
        {
            base.CreateSink();
            try
            {
                cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new WebBrowserEvents(this), typeof(DWebBrowserEvents2));
            }
            catch
            {
            }
        }

        protected override void DetachSink()
        {
            if (cookie != null)
            {
                cookie.Disconnect();
                cookie = null;
            }
            base.DetachSink();
        }

        private bool OnNewWindow(string url)
        {
            WebBrowserExtendedNavigatingEventArgs args = new WebBrowserExtendedNavigatingEventArgs(url);
            if (BeforeNewWindow != null)
            {
                BeforeNewWindow(this, args);
            }
            return args.Cancel;
        }

        /// <summary>The browser's event interface; public so that COM can call the sink.</summary>
        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface DWebBrowserEvents2
        {
            [DispId(273)]
            void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool Cancel, [In] uint dwFlags, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrlContext, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl);
        }

        private class WebBrowserEvents : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly FunWebBrowser browser;

            public WebBrowserEvents(FunWebBrowser browser)
            {
                this.browser = browser;
            }

            public void NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
            {
                Cancel = browser.OnNewWindow(bstrUrl);
            }
        }
    }
}
