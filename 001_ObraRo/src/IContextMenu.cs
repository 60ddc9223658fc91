/*
 * Context-menu handler for the embedded Chromium browsers. It empties every menu model before
 * display and leaves running the menu to the default path, so right-clicking shows no entries.
 */
using CefSharp;
using CefSharp.WinForms;

namespace ObraRo {
    class IContextMenu: IContextMenuHandler {
        const int ShowDevTools = 26501;
        const int CloseDevTools = 26502;
        void IContextMenuHandler.OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();
        }

        bool IContextMenuHandler.OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags) {
            // Command ids 26501 and 26502 open and close the developer tools. Returning false
            // afterwards still passes the command on to default handling.
            if ((int)commandId == ShowDevTools) {
                browser.ShowDevTools();
            }
            if ((int)commandId == CloseDevTools) {
                browser.CloseDevTools();
            }
            return false;
        }

        void IContextMenuHandler.OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }

        bool IContextMenuHandler.RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback) {
            // false keeps the default menu runner, which receives the already cleared model.
            return false;
        }
    }
}
