/*
 * Builds the embedded browser and holds its static event handlers, which report page events to the
 * host window through xSendMessage. Each navigation sends the title with code NewTitel, each
 * request for a new window is cancelled and its URL sent as NewPage, and each completed document
 * hands its HTML to Tools.SaveHTML for background parsing. Script errors in loaded pages are
 * marked handled.
 */
namespace FunBrowser
{
    using FunClass;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    internal class SubFormControls
    {
        /// <summary>
        /// Message codes passed as the third argument of xSendMessage.send: 0x41 for a page title,
        /// 0x21 for a URL that asked for a new window.
        /// </summary>
        private const int NewTitel = 0x41;
        private const int NewPage = 0x21;

        public static void _DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            FunWebBrowser browser = (FunWebBrowser)sender;
            // Only a fully loaded document has its text passed on; SaveHTML then scans it on its
            // own thread.
            if (browser.ReadyState == WebBrowserReadyState.Complete)
            {
                string html = browser.DocumentText;
                Tools.SaveHTML(html);
            }
            PublicData.LogString("cookie length : " + browser.Document.Cookie.Length);
            // Attached on every DocumentCompleted, so each loaded document's window gets the
            // handler that swallows its script errors.
            browser.Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
        }

        public static void _Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Each navigation reports the page title to the host.
            string title = PublicData.TitelStringSet(((FunWebBrowser)sender).DocumentTitle);
            // The title passes through PublicData.TitelStringSet before it is sent.
            new xSendMessage().send(FunBrowser.RootParenthWnd, title, NewTitel, FunBrowser.ThisParenthWnd);
        }
        public void _StatusTextChanged(object sender, EventArgs e)
        {
        }

        public static void _ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
        }

        public static FunWebBrowser CreateBrowser()
        {
            // The context menu is off and script error dialogs are suppressed; Name comes from
            // PublicData.SubBrowserName.
            FunWebBrowser browser = new FunWebBrowser
            {
                IsWebBrowserContextMenuEnabled = false,
                Location = new Point(3, 0x30),
                MinimumSize = new Size(20, 20),
                Size = new Size(0x4b7, 0x222),
                ScriptErrorsSuppressed = true,
                Margin = new Padding(0),
                Name = PublicData.SubBrowserName
            };
            // BeforeNewWindow and BeforeNavigate are FunWebBrowser events with plain EventHandler
            // signatures, so webBrowser_BeforeNewWindow casts its arguments back.
            browser.BeforeNewWindow += new EventHandler(SubFormControls.webBrowser_BeforeNewWindow);
            browser.BeforeNavigate += new EventHandler(SubFormControls.webBrowser_BeforeNavigated);
            browser.Navigated += new WebBrowserNavigatedEventHandler(SubFormControls._Navigated);
            browser.ProgressChanged += new WebBrowserProgressChangedEventHandler(SubFormControls._ProgressChanged);
            browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(SubFormControls._DocumentCompleted);
            return browser;
        }

        private static void xBrowser_LostFocus(object sender, EventArgs e)
        {
        }
        
        public static void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            // Marking the error handled keeps the browser from showing its own script error
            // dialog.
            e.Handled = true;
        }

        public static void webBrowser_BeforeNavigated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// New windows are never opened inside this process; the request is cancelled and its URL
        /// is sent to the host as NewPage so the host decides how to open it.
        /// </summary>
        public static void webBrowser_BeforeNewWindow(object sender, EventArgs e)
        {
            // The event carries WebBrowserExtendedNavigatingEventArgs, whose Cancel and Url are
            // needed here.
            WebBrowserExtendedNavigatingEventArgs args = e as WebBrowserExtendedNavigatingEventArgs;
            args.Cancel = true;
            new xSendMessage().send(FunBrowser.RootParenthWnd, args.Url, NewPage, FunBrowser.ThisParenthWnd);
        }
    }
}
