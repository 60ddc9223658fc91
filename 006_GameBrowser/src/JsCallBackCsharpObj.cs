/*
 * Takes a comma-separated address string for the browser it wraps and stores it in BrowserHtml's
 * panel table as space-separated gift, pay and service addresses.
 */
using CefSharp.WinForms;
using System;
using System.Windows.Forms;

namespace GameBrowser
{
    class JsCallBackCsharpObj
    {
        private readonly ChromiumWebBrowser Thisbrowser;
        public JsCallBackCsharpObj(ChromiumWebBrowser rootbrowser)
        {
            Thisbrowser = rootbrowser;
        }
        public void sendurl(String url)
        {
            if (url != null && url.IndexOf(",") > 0)
            {
                // "g,p,s" becomes "g p s", the form the BrowserHtml getters split on spaces; input
                // with no comma after its first character is ignored.
                string newurl = url.Replace(",", " ");
                Panel panel = (Panel)Thisbrowser.Parent;
                BrowserHtml.GetURL.Remove(panel);
                BrowserHtml.GetURL.Add(GameBrowser.MainWebPanel, newurl);
            }
        }
    }
}
