/*
 * Builds the main ChromiumWebBrowser and wires its handlers and events. URLs seen at frame load
 * start and on address change are classified by BoxLifespanHandler.IsOpenWindowsType, and matching
 * types pass the page to a plugin host, an IE host or an external launcher while the embedded
 * browser is blanked or sent back. Main-frame loads can be captured as HTML and handed to
 * BrowserHtml, and page titles are copied to the main form caption. UI work is posted with
 * BeginInvoke and is skipped when a handler already runs on the UI thread.
 */
using CefSharp;
using CefSharp.WinForms;
using FunClass;
using System.Windows.Forms;

namespace GameBrowser
{
    /// <summary>
    /// 浏览器obj
    /// </summary>
    class BoxBrowser
    {
        /// <summary>
        /// Control name that BoxAchieve compares with the focused control's name to route hotkeys.
        /// </summary>
        public static string BrowserId = "CDFGT-DERF-DSWE-888-222-SWEDASWQA" ;
        //根窗体 
        private Form RootForm;
        /// <summary>
        /// Set while an IE-host hand-off is queued, so further type-5 address changes are ignored
        /// until it has run.
        /// </summary>
        private bool isruning = false;

        /// <summary>
        /// Not changed anywhere in this class, so the page capture depends only on the other
        /// conditions in WebBrowserFrameLoadEnded.
        /// </summary>
        private bool isSleep = true;

        /// <summary>
        /// 创建浏览器
        /// </summary>
        /// <param name="Url">打开地址</param>
        /// <param name="rootForm">进行html保存时候需要主窗口</param>
        /// <returns></returns>
        public ChromiumWebBrowser GetBrowser(string Url , Form rootForm) {
            // Stored for SaveHTML and OnBrowserTitleChanged, which dereference it.
            RootForm = rootForm;
            var browser = new ChromiumWebBrowser(Url)
            {
                Dock = DockStyle.Fill
            };
            browser.RequestHandler = new BRequestHandler();
            browser.LifeSpanHandler = new BoxLifespanHandler();
            // This name is what GetFocusedCtrlName returns when the browser has focus, which
            // enables the hotkeys.
            browser.Name = BrowserId;
            browser.FrameLoadEnd += WebBrowserFrameLoadEnded;

            // 右键菜单事件
            browser.MenuHandler = new IContextMenu();

            //JS Call C#    JavaScript需声明c#类型的变量，c#添加一个方法getUserName()传给JavaScript，在JavaScript调用getUserName()方法来获得用户名
            browser.RegisterJsObject("JsCallBackCsharpObj", new JsCallBackCsharpObj(browser) , null);
            // 绑定title 和 url change事件
            browser.TitleChanged += OnBrowserTitleChanged;
            browser.AddressChanged += OnBrowserAddressChanged;

            browser.LoadError += Thisbrowser_LoadError;

            browser.FrameLoadStart += Thisbrowser_FrameLoadStart;//server 需要判断url

            browser.JsDialogHandler = new JsDialogHandler(browser);
            browser.LoadingStateChanged += Thisbrowser_LoadingStateChanged;

            return browser;
        }
     
        #region 浏览器状态   //此为预留接口  Start
        private void Thisbrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
        }

        private void Thisbrowser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            // Type 6 hands the URL to the plugin host and blanks the browser; type 7 goes back and
            // opens the URL externally; other types load normally.
            int type = BoxLifespanHandler.IsOpenWindowsType(e.Url);
            switch (type) { 
                case 6:
                    if (GameBrowser.MainForm.InvokeRequired)
                    {
                        GameBrowser.MainForm.BeginInvoke(new MethodInvoker(() =>
                        {
                            BrowserHost.CreateAppHost(e.Url, GetConfig.PluginName);
                            // Loading about:blank takes the embedded browser off the game page
                            // once the host has been created.
                            GameBrowser.xbrowser.Load("about:blank");
                        }));
                    }
                    break;
                case 7:

                    try {
                        // A failure in either step is shown in a message box instead of being
                        // thrown.
                        e.Browser.GoBack();
                       OpenWindowsToExternal(e.Url);      //URL全部 使用Chrome浏览器打开
                    }
                    catch
                    {
                        MessageBox.Show("操作失敗！");
                    }

                    break;
                default:
                    break; 
            }
        }

        /// <summary>
        /// Starts the plugin program with the configured arguments; nothing runs when called on the
        /// UI thread.
        /// </summary>
        public void CallProcess() {
            if (GameBrowser.MainForm.InvokeRequired)
            {
                GameBrowser.MainForm.BeginInvoke(new MethodInvoker(() =>
                {
                    var startInfo = new System.Diagnostics.ProcessStartInfo(GetConfig.PluginName);
                    startInfo.Arguments = GetConfig.PluginAge;
                    System.Diagnostics.Process.Start(startInfo);
                }));
            }
        }
        //失败页面  start
        private void Thisbrowser_LoadError(object sender, LoadErrorEventArgs e)
        {
            // Only main-frame failures are reported; errors in subframes are silent.
            if (e.Frame.IsMain && e.ErrorCode != CefErrorCode.Aborted)  // an aborted load is no failure
                MessageBox.Show("暫時無法連接 : \n " +e.FailedUrl ,  "Pellarel Box", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

        }
        //失败页面 //end

        #endregion

        //实现title 动态变化
        #region server 需要判断url   网站新窗体地址

        private void OnBrowserAddressChanged(object sender, AddressChangedEventArgs e)
        {
            
            int type = BoxLifespanHandler.IsOpenWindowsType(e.Address);
            //5:ie 打开
            //IE 打开
            if (type == 5 && !isruning)
            {
                // The flag is set before posting and cleared inside the posted action, so the next
                // type-5 address is handled only after this one has finished.
                isruning = true;
                if (GameBrowser.MainForm.InvokeRequired)
                {
                    GameBrowser.MainForm.BeginInvoke(new MethodInvoker(() =>
                    {

                        BrowserHost.CreateAppHost(e.Address, PublicData.FunBrowserName);
                        GameBrowser.xbrowser.Load("about:blank");
                        isruning = false;
                    }));
                }
            }
        }

        //operation  start 
        //使用默认浏览器打开
        public void OpenWindowsToExternal(string url) {

            // The external start is posted only when called off the UI thread.
            if (GameBrowser.MainForm.InvokeRequired)
            {
                GameBrowser.MainForm.BeginInvoke(new MethodInvoker(() =>
                {

                    new ExternalGame().StartGame(url, GetConfig.PluginName);
                }));
            }
        }
        //operation end
        #endregion


        #region 每次框架load结束 执行 保存页面,在离开时不保存  //start此为预留接口

        // 每次框架load结束  执行 保存页面,在离开时不保存
        private void WebBrowserFrameLoadEnded(object sender, FrameLoadEndEventArgs e)
        {
            var browser = (ChromiumWebBrowser)sender;
            //保存页面,在离开时不保存
            if (isSleep && e.Frame.IsMain && RootForm != null  && browser != null 
                && browser.IsBrowserInitialized  && browser.IsLoading)
            {
                // Capture needs isSleep, the main frame, a root form, and an initialized browser
                // still reporting IsLoading; the source is fetched asynchronously and saved in the
                // continuation.
                browser.GetSourceAsync().ContinueWith(taskHtml =>
                {
                    // The task has completed when the continuation runs, so Result does not block;
                    // a faulted fetch rethrows here.
                    var html = taskHtml.Result;
                    //缓存页面需要 重新设置大写...仅仅保存html 文件
                    SaveHTML(browser, html);
                });
            }
        }
        //保存页面
        public void SaveHTML(ChromiumWebBrowser browser , string html)
        {
            // browser.Parent is cast to Panel, so the browser must sit directly in a Panel.
            if (RootForm.InvokeRequired)
            {
                RootForm.BeginInvoke(new MethodInvoker(() =>
                {
                    BrowserHtml bh = new BrowserHtml();
                    bh.SaveHTML((Panel)browser.Parent, html);
                }));
            }

        }
        #endregion

        #region 页面title 动态变化  反向显示  
        private void OnBrowserTitleChanged(object sender, TitleChangedEventArgs args)
        {
            if (RootForm.InvokeRequired)
            {
                RootForm.BeginInvoke(new MethodInvoker(() =>
                {
                    // The caption is built from the page title by TitelStringSet.
                    GameBrowser.MainForm.Text = PublicData.TitelStringSet(args.Title);
                    GameBrowser.MainForm.Refresh();
                }));
            }
        }
        #endregion

    }
}
