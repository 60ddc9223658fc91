/*
 * Builds the main embedded FunWebBrowser, which fills its parent, has no context menu and
 * suppresses script errors. It also routes every attempt to open a new window. The request is
 * cancelled, and depending on IsOpenWindowsType the URL goes to a separate 800x600 Chromium
 * window, a game sub-window, a new tab, or nowhere. The routing codes come from a fixed
 * facebook.com test and then GetAppConfig.CheckExcludeUrl, so the configuration must be loaded
 * before pages open windows.
 */
using System;
using System.Windows.Forms;
using FunClass;
using CefSharp.WinForms;
using CefSharp;
using System.Drawing;

namespace ObraRo {
    class WebView {
        public FunWebBrowser CreateBrowser() {
            FunWebBrowser webBrowser = new FunWebBrowser();
            //Location
            webBrowser.Location = new System.Drawing.Point(3, 48);
            webBrowser.MinimumSize = new System.Drawing.Size(20, 20);

            // Dock = DockStyle.Fill below overrides this size and the location once the control is
            // inside a parent.
            webBrowser.Size = new System.Drawing.Size(1207, 546);
            webBrowser.ScriptErrorsSuppressed = true;
            webBrowser.Margin = new System.Windows.Forms.Padding(0);
            webBrowser.Dock = DockStyle.Fill;
            webBrowser.IsWebBrowserContextMenuEnabled = false;
            webBrowser.AllowWebBrowserDrop = false;
            webBrowser.BeforeNewWindow += new EventHandler(webBrowser_BeforeNewWindow);
            webBrowser.BeforeNavigate += new EventHandler(webBrowser_BeforeNavigated);
            webBrowser.Navigated += _Navigated;
            webBrowser.DocumentCompleted += _DocumentCompleted;
            return webBrowser;
        }
        public void webBrowser_BeforeNavigated(object sender, EventArgs e) {
        }
        public void _Navigated(object sender, WebBrowserNavigatedEventArgs e) {
        }
        public void webBrowser_BeforeNewWindow(object sender, EventArgs e) {
            // FunWebBrowser must raise BeforeNewWindow with WebBrowserExtendedNavigatingEventArgs;
            // with any other argument type, args is null.
            WebBrowserExtendedNavigatingEventArgs args = e as WebBrowserExtendedNavigatingEventArgs;
            // Every new window is cancelled first, so the built-in browser never opens one itself.
            // Codes 0 and 5 open nothing: with an empty _Config, a non-facebook URL gets 0 and is
            // dropped.
            args.Cancel = true;
            int isWindowsType = IsOpenWindowsType(args.Url);
            if (isWindowsType == 1) {
                openInGoogle(args.Url);
            }else if (isWindowsType == 2) {
                OpenWindowsToSunForm(args.Url);
            }else if(isWindowsType == 3) {
                OpenWindowsToTab(args.Url);
            }
        }
        //另開外著視器
        private void openInGoogle(string targetUrl)
        {
            int formWidth = 800;
            int formHeight = 600;
            var browser = new ChromiumWebBrowser(targetUrl)
            {
                Dock = DockStyle.Fill,
                LifeSpanHandler = new BoxLifespanHandler()
            };
            var form = new Form
            {
                Width = formWidth,
                Height = formHeight,
                ShowIcon = false,
                MaximizeBox = true,
                MinimizeBox = false,
                StartPosition = FormStartPosition.CenterScreen
            };
            //使用面板載入       
            form.Controls.Add(browser);
            // The form is shown modeless and no reference is kept; it stays open until the user
            // closes it.
            form.Show();
            browser.Load(targetUrl);
        }
        //開啟子視窗
        public void OpenWindowsToSunForm(string url) {
            FunctionAchieve funMethod = new FunctionAchieve();
            funMethod.OpenSubFormInGame(url);            
        }
        //開啟頁籤
        public void OpenWindowsToTab(string url) {
            BoxBrowser xbrowser = new BoxBrowser();
            // The tab browser is created for the URL against BoxForm.MainForm and then handed,
            // together with the URL, to a new tab panel.
            ChromiumWebBrowser newTabBrowser = xbrowser.GetBrowser(url, BoxForm.MainForm);
            FunPanelControls.xCreateNewTabPanel(url, newTabBrowser, null);
        }
        //判断Url在新視窗打開類型  
        // Report 0 不打開網址
        // 1,Facebook    到外部瀏覽器
        // 2,SubForm    打開子視窗
        // 3,new tab    新頁簽
        public int IsOpenWindowsType(string url) {
            //Facebook
            if (url.IndexOf("facebook.com") >= 0 || url.IndexOf("apps.facebook.com") >= 0) {
                return 1;
            }
            //exclue config
            return GetAppConfig.CheckExcludeUrl(url);
        }
        public void _DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            FunWebBrowser web = (FunWebBrowser)sender;
            if (web.ReadyState == WebBrowserReadyState.Complete) {
                string html = web.DocumentText;
            }
            // The handler is attached to the window of each completed document and marks every
            // script error as handled, so no error dialog appears.
            web.Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
        }
        public void Window_Error(object sender, HtmlElementErrorEventArgs e) {
            e.Handled = true;
        }
    }
}
