using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObraRo
{
    /// <summary>
    /// The Internet Explorer control's DWebBrowserEvents2 event interface, reduced to
    /// BeforeNavigate2 (DISPID 250): the one event that carries the posted form data.
    /// </summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DWebBrowserEvents2
    {
        [DispId(250)]
        void BeforeNavigate2([MarshalAs(UnmanagedType.IDispatch)] object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);
    }

    public delegate void BeforeNavigate2Handler(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);

    /// <summary>
    /// Hands a WebBrowser's BeforeNavigate2 event to a form's handler (MLogin, RegForm).
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class BeforeNavigate2Sink : DWebBrowserEvents2
    {
        private readonly BeforeNavigate2Handler handler;
        // The connection lasts while the browser holds this sink; the cookie would disconnect
        // when collected, so the sink keeps it.
        private AxHost.ConnectionPointCookie cookie;

        private BeforeNavigate2Sink(BeforeNavigate2Handler handler)
        {
            this.handler = handler;
        }

        public static void Connect(WebBrowser browser, BeforeNavigate2Handler handler)
        {
            try
            {
                object activeX = browser.ActiveXInstance;
                BeforeNavigate2Sink sink = new BeforeNavigate2Sink(handler);
                sink.cookie = new AxHost.ConnectionPointCookie(activeX, sink, typeof(DWebBrowserEvents2));
            }
            catch (NotSupportedException)
            {
                // Mono's WebBrowser has no ActiveX instance, and so no such event.
            }
        }

        public void BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
        {
            handler(pDisp, ref URL, ref Flags, ref TargetFrameName, ref PostData, ref Headers, ref Cancel);
        }
    }
}
