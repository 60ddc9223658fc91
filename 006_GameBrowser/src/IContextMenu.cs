/*
 * Handles the CEF right-click menu by removing every item before it is shown, and maps two custom
 * command ids to opening and closing the developer tools.
 */
using CefSharp;

namespace GameBrowser
{
    class IContextMenu : IContextMenuHandler
    {
        #region 先不要用右鍵功能:
        private const int ShowDevTools = 26501;
        private const int CloseDevTools = 26502;

        void IContextMenuHandler.OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // Clearing the model leaves the menu with no items, which is how CEF is told to show
            // no context menu.
            model.Clear();
        }

        bool IContextMenuHandler.OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            if ((int)commandId == ShowDevTools)
            {
                browser.ShowDevTools();
            }

            if ((int)commandId == CloseDevTools)
            {
                browser.CloseDevTools();
            }

            // false tells CEF the command was not handled here, even after the DevTools call.
            return false;
        }

        void IContextMenuHandler.OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }

        bool IContextMenuHandler.RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            //Return false will display default menu
            return false;
        }

        #endregion //先不要用右鍵功能
    }

}
