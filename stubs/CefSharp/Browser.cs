// Stand-in for CefSharp (the embedded Chromium browser, a renderer that is not rebuilt here): it shows
// pages plainly. This file: the browser interfaces, the handler interfaces that the launcher
// implements, their parameter types, the event arguments and the extension methods.
using System;
using System.Threading.Tasks;
using CefSharp.WinForms;

namespace CefSharp
{
    public interface IWebBrowser : IDisposable
    {
        void Load(string url);
    }

    public interface IBrowser : IDisposable
    {
        bool IsLoading { get; }
        void GoBack();
        void CloseBrowser(bool forceClose);
        void Reload(bool ignoreCache = false);
    }

    public interface IFrame : IDisposable
    {
        bool IsMain { get; }
    }

    public interface IWindowInfo
    {
        int X { get; set; }
        int Y { get; set; }
        int Width { get; set; }
        int Height { get; set; }
    }

    public interface IPopupFeatures { }
    public interface IBrowserSettings { }
    public interface IContextMenuParams { }
    public interface IRunContextMenuCallback { }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IJsDialogCallback
    {
        void Continue(bool success);
    }

    public enum WindowOpenDisposition { Unknown, CurrentTab, SingletonTab, NewForegroundTab, NewBackgroundTab, NewPopup, NewWindow, SaveToDisk, OffTheRecord, IgnoreAction }
    public enum CefJsDialogType { Alert = 0, Confirm, Prompt }
    public enum CefMenuCommand { NotFound = -1 }
    public enum CefErrorCode { Failed = -2, Aborted = -3 }
    [Flags] public enum CefEventFlags { None = 0 }

    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
        void OnAfterCreated(IWebBrowser browserControl, IBrowser browser);
        bool DoClose(IWebBrowser browserControl, IBrowser browser);
        void OnBeforeClose(IWebBrowser browserControl, IBrowser browser);
    }

    public interface IJsDialogHandler
    {
        bool OnJSDialog(IWebBrowser browserControl, IBrowser browser, string originUrl, CefJsDialogType dialogType, string messageText, string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage);
        bool OnJSBeforeUnload(IWebBrowser browserControl, IBrowser browser, string message, bool isReload, IJsDialogCallback callback);
        void OnResetDialogState(IWebBrowser browserControl, IBrowser browser);
        void OnDialogClosed(IWebBrowser browserControl, IBrowser browser);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    // Nothing in a plain page asks the request handler anything: every request goes through.
    public interface IRequestHandler { }

    public class BindingOptions { }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(IBrowser browser, string url) { Browser = browser; Url = url; }
        public IBrowser Browser { get; }
        public string Url { get; }
    }

    /// <summary>
    /// Holds only the frame here; CefSharp's version also gives the browser, the URL and the HTTP
    /// status code.
    /// </summary>
    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame) { Frame = frame; }
        public IFrame Frame { get; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(IFrame frame, string failedUrl, CefErrorCode errorCode) { Frame = frame; FailedUrl = failedUrl; ErrorCode = errorCode; }
        public IFrame Frame { get; }
        public string FailedUrl { get; }
        public CefErrorCode ErrorCode { get; }
    }

    /// <summary>
    /// Holds only the browser here; CefSharp's version also reports IsLoading, CanGoBack and
    /// CanGoForward.
    /// </summary>
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(IBrowser browser) { Browser = browser; }
        public IBrowser Browser { get; }
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(string address) { Address = address; }
        public string Address { get; }
    }

    public class TitleChangedEventArgs : EventArgs
    {
        public TitleChangedEventArgs(string title) { Title = title; }
        public string Title { get; }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>The HTML of the page last loaded (empty for about:blank).</summary>
        public static Task<string> GetSourceAsync(this IWebBrowser browser)
        {
            // A browser that is not a ChromiumWebBrowser gets an empty string here, whereas
            // CefSharp reads the source from the browser's main frame.
            return Task.FromResult((browser as ChromiumWebBrowser)?.Source ?? "");
        }

        // A popup here is an ordinary ChromiumWebBrowser placed by the handler; nothing to attach.
        public static void SetAsPopup(this IWebBrowser browser)
        {
        }

        // There are no DevTools for a plain page.
        public static void ShowDevTools(this IBrowser cefBrowser)
        {
        }

        /// <summary>
        /// Does nothing here, where CefSharp closes the DevTools window that ShowDevTools opened.
        /// </summary>
        public static void CloseDevTools(this IBrowser cefBrowser)
        {
        }
    }
}
