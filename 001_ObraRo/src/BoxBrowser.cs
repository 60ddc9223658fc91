/*
 * Builds ChromiumWebBrowser tabs for the main window and reacts to their events. GetBrowser
 * records the root form, creates a browser docked to fill its parent, attaches lifespan, menu and
 * JS-dialog handlers plus the event handlers below, and takes a progress indicator from
 * BoxProgress. Chromium raises these events off the UI thread, so each handler queues its UI work
 * with BeginInvoke on RootForm or BoxForm.MainForm. The tab panel for a browser is found through
 * OBJDictionary. Loading state toggles the indicator on that panel, main-frame errors show a
 * message and close the tab, mode-5 addresses move the tab to a helper process, and finished
 * main-frame loads pass the page source to BrowserHtml.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using FunClass;

namespace ObraRo
{
    internal class BoxBrowser
    {
        private Form RootForm;
        /// <summary>
        /// Every browser created here gets this value as its control Name.
        /// </summary>
        public static string BrowserId = "CDFGT-DERF-DSWE-888-999-SWEDASWQA";
        /// <summary>
        /// Starts true and is set false when this instance hands its tab to the helper process;
        /// after that, title updates and page-source saving stop.
        /// </summary>
        private bool isSleep = true;
        public ProgressIndicator LoadprogressBar;
        private FunPanel fpanel;
        /// <summary>
        /// 0 while the progress indicator is off the panel and 1 while it is added; it keeps the
        /// indicator from being added to the panel twice.
        /// </summary>
        private int LoadingBarstat = 0;


        /// <summary>
        /// RootForm must be set here before any event fires, because the handlers dereference it.
        /// Each call replaces RootForm and LoadprogressBar, so these fields follow the browser from
        /// the latest call.
        /// </summary>
        public ChromiumWebBrowser GetBrowser(string Url, Form rootForm)
        {
            RootForm = rootForm;
            var ThisBrowser = new ChromiumWebBrowser(Url)
            {
                Dock = DockStyle.Fill,
            };
            ThisBrowser.LifeSpanHandler = new BoxLifespanHandler();
            ThisBrowser.Name = BrowserId;
            ThisBrowser.FrameLoadEnd += WebBrowserFrameLoadEnded;
            ThisBrowser.MenuHandler = new IContextMenu();
            ThisBrowser.TitleChanged += OnBrowserTitleChanged;
            ThisBrowser.AddressChanged += OnBrowserAddressChanged;
            ThisBrowser.LoadError += Thisbrowser_LoadError;
            ThisBrowser.FrameLoadStart += Thisbrowser_FrameLoadStart;
            ThisBrowser.JsDialogHandler = new JsDialogHandler(ThisBrowser);
            ThisBrowser.LoadingStateChanged += Thisbrowser_LoadingStateChanged;
            LoadprogressBar = BoxProgress.GetProgressIndicator();
            return ThisBrowser;
        }

        private void Thisbrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            ChromiumWebBrowser Thiswebview = (ChromiumWebBrowser)sender;
            // The panel is looked up on every change; a browser with no registered panel gets no
            // indicator.
            fpanel = OBJDictionary.GetWebBrowserFunPanel(Thiswebview);
            if (fpanel != null)
            {
                if (e.Browser.IsLoading)
                {
                    SettingLoadingBarStart(fpanel);
                }
                else
                {
                    SettingLoadingBarStop(fpanel);
                }
            }

        }
        private void SettingLoadingBarStart(FunPanel fpanel)
        {
            if (RootForm.InvokeRequired)
            {
                RootForm.BeginInvoke((MethodInvoker)delegate
                {
                    // On the first start the indicator sits 8 pixels from the left and is centred
                    // vertically: a 40-pixel panel and a 16-pixel bar give a top of (40-16)/2 =
                    // 12. Later starts only restart the indicator.
                    if (LoadingBarstat == 0)
                    {
                        LoadprogressBar.Location = new System.Drawing.Point(8, (fpanel.Size.Height - LoadprogressBar.Height) / 2);
                        fpanel.Controls.Add(LoadprogressBar);
                        LoadprogressBar.BringToFront();
                        LoadprogressBar.Start();
                        LoadingBarstat = 1;
                    }
                    else
                    {
                        LoadprogressBar.Start();
                    }
                });
            }
        }
        private void SettingLoadingBarStop(FunPanel fpanel)
        {
            if (RootForm.InvokeRequired)
            {
                RootForm.BeginInvoke((MethodInvoker)delegate
                {
                    // Removes the indicator only if it was added, and resets the state so the next
                    // load adds it again.
                    if (LoadingBarstat == 1)
                    {
                        LoadprogressBar.Stop();
                        fpanel.Controls.Remove(LoadprogressBar);
                        LoadingBarstat = 0;
                    }
                });
            }
        }
        private void Thisbrowser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {

        }

        private void Thisbrowser_LoadError(object sender, LoadErrorEventArgs e)
        {
            // Only main-frame failures are handled, so a failing iframe does not close the tab; an
            // aborted load (a link clicked before the page finished, or a download) is no failure.
            if (e.Frame.IsMain && e.ErrorCode != CefErrorCode.Aborted)
            {
                ChromiumWebBrowser Thiswebview = (ChromiumWebBrowser)sender;
                FunPanel fpanel = OBJDictionary.GetWebBrowserFunPanel(Thiswebview);

                if (fpanel != null)
                {
                    if (RootForm.InvokeRequired)
                    {
                        RootForm.BeginInvoke((MethodInvoker)delegate
                        {
                            // The indicator comes off the panel before the dialog appears, so the
                            // failed tab does not keep a running bar.
                            fpanel.Controls.Remove(LoadprogressBar);
                        });
                    }
                }
                // The message box blocks this event thread until the user answers.
                var result = MessageBox.Show("暫時無法連接 : \n " + e.FailedUrl, "ObraRo", MessageBoxButtons.OK, MessageBoxIcon.Information);

                if (result == DialogResult.OK)
                {
                    if (RootForm.InvokeRequired)
                    {
                        RootForm.BeginInvoke((MethodInvoker)delegate
                        {
                            if (fpanel != null)
                            {
                                // The root page is never closed by a load error; any other tab is
                                // closed through xCloserPage.
                                if (fpanel.Handle != FunPanelControls.rootPage)
                                {
                                    FunPanelControls.xCloserPage(fpanel);
                                }
                            }
                        });
                    }
                }
            }
        }

        private void OnBrowserAddressChanged(object sender, AddressChangedEventArgs e)
        {
            var type = BoxLifespanHandler.IsOpenWindowsType(e.Address);
            // Mode 5 addresses are moved to the helper process: this browser's tab is closed and
            // reopened as a helper-hosted tab at the same address.
            if (type == 5)
            {
                if (BoxForm.MainForm.InvokeRequired)
                {
                    BoxForm.MainForm.BeginInvoke((MethodInvoker)delegate
                    {
                        // Clearing isSleep stops this instance's title and source handlers for the
                        // tab being replaced.
                        isSleep = false;
                        // Layout is suspended while the old tab closes and resumed without forcing
                        // a layout pass before the new tab is created.
                        BoxForm.MainForm.SuspendLayout();
                        FunPanel currentPage = OBJDictionary.GetWebBrowserFunPanel((ChromiumWebBrowser)sender);
                        FunPanelControls.xCloserPage(currentPage);
                        BoxForm.MainForm.ResumeLayout(false);
                        // The host carries this address to the helper process, and the new tab
                        // gets only the host, no Chromium browser.
                        ApplicationHost host = FunBrowserHost.GetAppBrowser(e.Address);
                        FunPanelControls.xCreateNewTabPanel(e.Address, null, host);
                    });
                }
            }
        }

        private void WebBrowserFrameLoadEnded(object sender, FrameLoadEndEventArgs e)
        {
            var browser = (ChromiumWebBrowser)sender;
            // Only main-frame loads count, and only while this instance has not handed its tab to
            // the helper process.
            if (isSleep && e.Frame.IsMain && RootForm != null && browser != null)
            {
                if (browser.IsBrowserInitialized && browser.IsLoading)
                {
                    var task = browser.GetSourceAsync();
                    // The continuation runs on a thread-pool thread and SaveHTML moves the work to
                    // the UI thread. If GetSourceAsync fails, reading Result throws inside the
                    // continuation.
                    task.ContinueWith(taskHtml =>
                    {
                        string html = taskHtml.Result;
                        SaveHTML(browser, html);
                    });
                }
            }
        }

        /// <summary>
        /// Maps the selected tab to its browser through OBJDictionary.TabToBrowser. A missing entry
        /// or a null selection throws; the exception is logged only when BoxForm.isDebug is set,
        /// and the method returns null.
        /// </summary>
        public ChromiumWebBrowser GetCurrentBrowser()
        {
            try
            {
                FunPanel currentPage = FunPanelControls.SelectPage;
                return OBJDictionary.TabToBrowser[currentPage];
            }
            catch (Exception q)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(MethodInfo.GetCurrentMethod() + " " + q);
                }
            }
            return null;
        }

        private void OnBrowserTitleChanged(object sender, TitleChangedEventArgs args)
        {
            if (isSleep)
            {
                var chromeBrowser = (ChromiumWebBrowser)sender;
                if (chromeBrowser != null && chromeBrowser.IsBrowserInitialized)
                {
                    // Titles are forwarded only while a load is in progress, and they reach
                    // AppControls.UpdateTitel on the UI thread.
                    if (chromeBrowser.IsLoading)
                    {
                        if (RootForm.InvokeRequired)
                        {
                            RootForm.BeginInvoke((MethodInvoker)delegate
                            {
                                AppControls.UpdateTitel(null, chromeBrowser, args.Title);
                            });
                        }
                    }
                }
            }
        }

        public void SaveHTML(ChromiumWebBrowser browser, string html)
        {
            if (RootForm.InvokeRequired)
            {
                RootForm.BeginInvoke((MethodInvoker)delegate
                {
                    var bh = new BrowserHtml();
                    // The browser must be parented by a GeckoPanel; any other parent throws
                    // InvalidCastException inside the queued delegate.
                    bh.panel = (GeckoPanel)browser.Parent;
                    bh.SaveHTML((GeckoPanel)browser.Parent, html, browser);
                });
            }
        }
    }
}
