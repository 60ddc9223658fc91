/*
 * Decides how each popup request from Chromium is handled, keyed by the integer type that
 * GetConfig.CheckExcludeUrl returns for the target URL. Type 1 opens a real popup browser in a new
 * owned form, type 3 loads the target into the same browser, and types 2, 5, 6 and 7 cancel the
 * popup while a sub page, IE host, plugin host or external launcher takes the URL on the UI
 * thread. Any other type is blocked. Returning true from OnBeforePopup cancels Chromium's own
 * popup, and false lets it use newBrowser. The close callbacks are empty and DoClose returns
 * false.
 */
using CefSharp;
using CefSharp.WinForms;
using FunClass;
using System;
using System.Windows.Forms;

namespace GameBrowser
{
    class BoxLifespanHandler : ILifeSpanHandler
    {
        /// <summary>
        /// 弹出新窗口时按地址类型处理
        /// </summary>
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string
       targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures,
       IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser
       newBrowser)
        {
            // The out parameter must be assigned on every path; null is the default.
            newBrowser = null;
      
            int type = IsOpenWindowsType(targetUrl);
            switch (type) {
                case 1:

                    var chromiumWebBrowser = (ChromiumWebBrowser)browserControl;
                    var chromiumBrowser = default(ChromiumWebBrowser);

                    // Window position and size, with defaults when not given
                    var windowX = windowInfo.X;
                    var windowY = windowInfo.Y;
                    // int.MinValue marks a size the page did not request, so the window defaults
                    // to 600 wide by 800 high.
                    var windowWidth = windowInfo.Width == int.MinValue ? 600 : windowInfo.Width;
                    var windowHeight = windowInfo.Height == int.MinValue ? 800 : windowInfo.Height;

                    // Blocks and creates new window on UI thread. Underlying Chromium wanted IBrowser object to be returned.
                    chromiumWebBrowser.Invoke(new Action(() =>
                    {
                        var browserOwnerForm = chromiumWebBrowser.FindForm();

                        // Reusing this handler applies the same popup rules to popups opened from
                        // the popup.
                        chromiumBrowser = new ChromiumWebBrowser(targetUrl)
                        {
                            LifeSpanHandler = this
                        };

                        // SetAsPopup makes this control take over the browser Chromium creates for
                        // the popup instead of creating its own.
                        chromiumBrowser.SetAsPopup();

                        var form = new Form
                        {
                            Left = windowX,
                            Top = windowY,
                            Width = windowWidth,
                            Height = windowHeight,
                            Text = targetFrameName,
                            ShowIcon = false,
                            MaximizeBox = true,
                            MinimizeBox = false,
                            StartPosition = FormStartPosition.CenterScreen
                        };

                        // As an owned form the popup stays above its owner and closes with it.
                        browserOwnerForm.AddOwnedForm(form);
                        form.Controls.Add(chromiumBrowser);

                        form.Show();
                    }));

                    newBrowser = chromiumBrowser;

                    // false lets Chromium create the popup into newBrowser.
                    return false;
                case 2://JS方式转跳URL
                    newBrowser = null;
                    OpenWindowsToSunForm(targetUrl); 
                    return true;
                case 3://iframe 页面 - -JS方式转跳URL
                    newBrowser = browserControl; //必须添加此项才能打开子窗口
                    // Loads the target in the current browser and cancels the popup.
                    browserControl.Load(targetUrl);
                    return true;
                case 5:
                    newBrowser = null;
                    OpenWindowsToIE(targetUrl);

                    return true;
                case 6:

                    newBrowser = null;
                    OpenWindowsToPluginHost(targetUrl);

                    return true;
                case 7: 
                    newBrowser = null; 
                    try
                    {
                        // The external launch is queued before GoBack; an exception from either
                        // shows ErrorBox.
                        OpenWindowsToExternal(targetUrl);
                        browser.GoBack();
                    }
                    catch
                    {
                        ErrorBox(); 
                    }
                    return true;
                default:
                    // Other types cancel the popup with no further action.
                    return true;
            }
        }

        public void ErrorBox() {
            // As in the other helpers here, the UI action is posted only when called off the UI
            // thread.
            if (GameBrowser.MainForm.InvokeRequired)
            {
                GameBrowser.MainForm.BeginInvoke(new MethodInvoker(() =>
                {
                    MessageBox.Show("操作失敗(000128)！");
                }));
            }
        }

        //operation  start 
        //使用默认浏览器打开
        public void OpenWindowsToExternal(string url)
        {

            if (GameBrowser.MainForm.InvokeRequired)
            {
                GameBrowser.MainForm.BeginInvoke(new MethodInvoker(() =>
                {

                    new ExternalGame().StartGame(url, GetConfig.PluginName);
                }));
            }
        }
        //operation  start 
        //6: 调用游戏DLL引擎启动游戏
        public void OpenWindowsToPluginHost(string url)
        {

            if (GameBrowser.MainForm.InvokeRequired)
            {
                GameBrowser.MainForm.BeginInvoke(new MethodInvoker(() =>
                {
                    // Loading about:blank afterwards takes the embedded browser off the page that
                    // started the host.
                    BrowserHost.CreateAppHost(url, GetConfig.PluginName);
                    GameBrowser.xbrowser.Load("about:blank");
                }));
            }
        }

        public void OpenWindowsToSunForm(string url)
        {
            if (GameBrowser.MainForm.InvokeRequired)
            {
                GameBrowser.MainForm.BeginInvoke(new MethodInvoker(() =>
                {
                    OpenSubFormInGame(url);
                }));
            }
        }
        public void OpenSubFormInGame(string url) {//在浏览器框架内打开
            int width = GameBrowser.MainForm.Size.Width;
            int height = GameBrowser.HeardPanel.Size.Height;
            // Unlike BoxAchieve.OpenSubForm, no OBJDictionary check is made here, so the same URL
            // can be opened more than once.
            SubForm subForm = new SubForm(url, width, height);
            GameBrowser.MainWebPanel.Controls.Add(subForm);
            subForm.Show();
            subForm.BringToFront();
        }
        //5:ie 打开
        //打开使用IE宿主窗口打开子窗口
        public void OpenWindowsToIE(string url)
        {
            if (GameBrowser.MainForm.InvokeRequired)
            {
                GameBrowser.MainForm.BeginInvoke(new MethodInvoker(() =>
                {
                    BrowserHost.CreateAppHost(url, PublicData.FunBrowserName);
                    GameBrowser.xbrowser.Load("about:blank");
                }));
            }
        }

        public void OnBeforeClose(IWebBrowser browser)
        {

        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        /// <summary>
        /// false lets the browser close normally.
        /// </summary>
        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        { 
                return false; 
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {

        }

        /// <summary>
        /// 判断打开新窗口类型
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static int IsOpenWindowsType(string url)
        {
            // BoxBrowser uses the same classification for frame-load and address-change events.
            return GetConfig.CheckExcludeUrl(url);
        }
    }
}
