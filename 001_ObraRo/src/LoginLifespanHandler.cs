/*
 * Handles popups raised by the login page's CefSharp browser. A target URL containing
 * "module=license" is passed to the system's default handler only if it is an absolute http or
 * https address, and no popup window is created. Any other target is loaded into the same browser
 * control rather than a new window. The remaining lifespan callbacks do nothing, and DoClose
 * returns false, which leaves closing to CefSharp.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using CefSharp;
using FunClass;
using System.Windows.Forms;

namespace ObraRo
{
    public class LoginLifespanHandler : ILifeSpanHandler
    {

        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures,IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            if (targetUrl.IndexOf("module=license") >=0)
            {
                try
                {
                    Uri licenseUri;
                    // A relative URL or one with another scheme is dropped without notice; a
                    // Win32Exception from Process.Start is caught and ignored.
                    if (Uri.TryCreate(targetUrl, UriKind.Absolute, out licenseUri)
                        && (licenseUri.Scheme == Uri.UriSchemeHttp || licenseUri.Scheme == Uri.UriSchemeHttps))
                    {
                        System.Diagnostics.Process.Start(licenseUri.AbsoluteUri);
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
                // Returning true with a null newBrowser cancels the popup, so no new browser
                // window is created for the license page.
                newBrowser = null;
                return true;
            }
            else
            {
                newBrowser = browserControl;

                browserControl.Load(targetUrl);

                return true;
            }
        }
        public void OnBeforeClose(IWebBrowser browser) { 
        
        }
        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }


        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return false;
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }
    }
}
