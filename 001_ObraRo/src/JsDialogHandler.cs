/*
 * Answers JavaScript dialogs for the Chromium browser it is built with, without showing any
 * window. Alerts, confirms and prompts are accepted at once; before-unload prompts are accepted
 * only when the owning browser carries one particular Name.
 */
using CefSharp;
using CefSharp.WinForms;


namespace ObraRo {
    class JsDialogHandler: IJsDialogHandler {
        private ChromiumWebBrowser mainbrowser;
        public JsDialogHandler(ChromiumWebBrowser thisBrowser) {

            this.mainbrowser = thisBrowser;
        }

        public bool OnJSDialog(IWebBrowser browserControl, IBrowser browser, string originUrl, CefJsDialogType dialogType, string messageText, string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage) {
            // Continue(true) accepts the dialog immediately, and returning true tells the engine
            // the dialog was handled here.
            callback.Continue(true);
            return true;
        }

        public bool OnJSBeforeUnload(IWebBrowser browserControl, IBrowser browser, string message, bool isReload, IJsDialogCallback callback) {
            try {
                // For any other browser name, or if reading the name throws, returning false
                // leaves the engine's default before-unload handling in place.
                if (this.mainbrowser.Name.Equals("AVC-089-077-12AZ")) {
                    // a closing tab's page leaves without asking; the engine waits for the answer
                    callback.Continue(true);
                    return true;
                }
            } catch { }
            return false;
        }

        public void OnResetDialogState(IWebBrowser browserControl, IBrowser browser) {
            
        }

        public void OnDialogClosed(IWebBrowser browserControl, IBrowser browser) {
           
        }
    }
}
