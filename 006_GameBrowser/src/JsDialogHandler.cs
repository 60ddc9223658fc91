/*
 * Answers page-script dialogs without showing any window, and lets one named browser leave pages
 * without an unload prompt.
 */
using CefSharp;
using CefSharp.WinForms;
using System;

namespace GameBrowser
{
    ///JavaScript彈出對話視窗的處理器
    class JsDialogHandler : IJsDialogHandler
    {
        private readonly ChromiumWebBrowser mainbrowser;
        public JsDialogHandler(ChromiumWebBrowser thisBrowser)
        {
            mainbrowser = thisBrowser;
        }
        public bool OnJSDialog(IWebBrowser browserControl, IBrowser browser, string originUrl, CefJsDialogType dialogType, string messageText, string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage)
        {
            // Every alert, confirm or prompt is accepted at once, and returning true tells CEF the
            // dialog was handled.
            callback.Continue(true);

            return true;

        }

        public bool OnJSBeforeUnload(IWebBrowser browserControl, IBrowser browser, string message, bool isReload, IJsDialogCallback callback)
        {
            try
            {
                // Only the browser with this exact Name skips the unload prompt. For any other
                // browser, or when Name is null and the catch runs, false leaves CEF's default
                // handling.
                if (mainbrowser.Name.Equals("AVC-089-077-12AZ"))
                {
                    callback.Continue(true);
                    return true;
                }
            }
            catch
            { }

            return false;
        }

        public void OnResetDialogState(IWebBrowser browserControl, IBrowser browser)
        {

        }

        public void OnDialogClosed(IWebBrowser browserControl, IBrowser browser)
        {

        }
    }

}
