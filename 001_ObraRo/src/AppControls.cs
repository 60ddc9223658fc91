/*
 * Places each tab's browser in a page panel inside one shared content panel and keeps the
 * OBJDictionary maps between tab, page panel and browser in step. xWorkingStartForWebBrowser
 * creates the page panel, records the tab's browser kind (1 for a ChromiumWebBrowser when no
 * ApplicationHost is passed, 2 otherwise) and passes control to AddGoogleBrowser or AddWebBrowser,
 * which mount the browser and start it. UpdateTitel and UpdateIcon look the tab up from its
 * browser to change its caption or icon. MainWebPanel must first be created by AddBtr or
 * AddWebPanel, because every page is added to it. The methods with try blocks swallow errors and
 * log them only when BoxForm.isDebug is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using FunClass;
using CefSharp.WinForms;

namespace ObraRo
{
    class AppControls
    {
        public static string UserId;
        public static string UserName;
        public static string iCon;
        public static string UserType;
        public static string NiceName;
        public static string Auto_Login;
        public static string Login_Username;
        public static string Login_Password;
        /// <summary>
        /// Shared container for all page panels. Each call to AddBtr or AddWebPanel replaces it, so
        /// pages added earlier stay in the previous instance.
        /// </summary>
        public static Panel MainWebPanel;

        #region 系統DLL
        //获得当前进程PID
        [DllImport("kernel32.dll")]
        public static extern int GetCurrentProcessId();

        #endregion



        /// <summary>
        /// When AppBrowser is null the Chromium path is taken and AppBrowser is never touched.
        /// Otherwise WebBrowser is not used at all. The new page panel is registered for the tab
        /// before either path runs.
        /// </summary>
        public static void xWorkingStartForWebBrowser(FunPanel tabPanel, string Url, ChromiumWebBrowser WebBrowser, ApplicationHost AppBrowser)
        {
            GeckoPanel NewPagePanel = GetPagePanel();
            NewPagePanel.BackColor = Color.White;

            // 標籤(tabPanel) 對應 的功能頁面 Panel
            OBJDictionary.TabToBPanel.Add(tabPanel, NewPagePanel);

            // The stored code of 1 or 2 is what later lookups by tab use to decide which browser
            // map applies.
            if (AppBrowser == null)  // 使用的是 Google 瀏覽器
            {
                OBJDictionary.BrowserType.Add(tabPanel, 1);
                AddGoogleBrowser(tabPanel, Url, WebBrowser, NewPagePanel);
            }
            else  // 使用的是 IE 瀏覽器
            {
                OBJDictionary.BrowserType.Add(tabPanel, 2);
                AddWebBrowser(tabPanel, Url, AppBrowser, NewPagePanel);
            }
        }

        public static void AddGoogleBrowser(FunPanel tabPanel, string Url, ChromiumWebBrowser WebBrowser, GeckoPanel NewPagePanel)
        {
            // TabToBrowser and BrowserToTab are kept as mirror images. Clearing both directions
            // first means a tab or browser that is registered again replaces its old pairing.
            OBJDictionary.TabToBrowser.Remove(tabPanel);
            OBJDictionary.BrowserToTab.Remove(WebBrowser);

            OBJDictionary.TabToBrowser.Add(tabPanel, WebBrowser);
            OBJDictionary.BrowserToTab.Add(WebBrowser, tabPanel);

            // The page goes into MainWebPanel before the browser goes into the page. All pages are
            // fill-docked on top of each other, so BringToFront makes this new one the visible
            // page.
            MainWebPanel.Controls.Add(NewPagePanel);
            NewPagePanel.Controls.Add(WebBrowser);
            NewPagePanel.BringToFront();

            MainWebPanel.Refresh();
            // Loading starts only after the browser has been parented and the panel refreshed.
            WebBrowser.Load(Url);
        }

        public static void AddWebBrowser(FunPanel tabPanel, string Url, ApplicationHost AppBrowser, GeckoPanel NewPagePanel)
        {
            // As in AddGoogleBrowser, the Remove calls clear any earlier mapping for this tab and
            // host, so the Add calls below do not throw on a duplicate key.
            OBJDictionary.TabToIE.Remove(tabPanel);
            OBJDictionary.IEToTab.Remove(AppBrowser);

            OBJDictionary.TabToIE.Add(tabPanel, AppBrowser);
            OBJDictionary.IEToTab.Add(AppBrowser, tabPanel);

            MainWebPanel.Controls.Add(NewPagePanel);
            NewPagePanel.Controls.Add(AppBrowser);
            NewPagePanel.BringToFront();

            MainWebPanel.Refresh();
            // The host is started with LoadProcess rather than from the Url argument.
            AppBrowser.LoadProcess();
        }

        //刷新
        public static void RefreshBrowser(FunPanel panel)
        {
            try
            {
                // If the lookup yields null, for example for a tab hosting an ApplicationHost,
                // nothing is refreshed.
                ChromiumWebBrowser browser = OBJDictionary.GetWebBrowser(panel);
                if (browser != null)
                {
                    browser.Refresh();
                }
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
            }
        }


        // 更新頁面狀態
        public static void UpdateTitel(ApplicationHost AppBrowser, ChromiumWebBrowser browser, string Titel)
        {
            try
            {
                // This count check is on the Chromium map, and it gates the ApplicationHost branch
                // as well.
                if (OBJDictionary.BrowserToTab.Count > 0)
                {
                    if (AppBrowser == null)
                    {
                        FunPanel tab = OBJDictionary.GetWebBrowserFunPanel(browser);
                        // The caption changes only for a tab that is registered with a browser
                        // type and is not the root page, so the root tab keeps its text.
                        if (OBJDictionary.BrowserType.ContainsKey(tab))
                        if (tab != null && tab.Handle != FunPanelControls.rootPage)
                        {
                            // The title is passed through TitelStringSet. The tab strip is then
                            // resized and the tab repainted, because the caption width may have
                            // changed.
                            tab.Text = PublicData.TitelStringSet(Titel);
                            FunPanelControls.ResizePanel();
                            tab.Refresh();
                        }
                    }
                    else
                    {
                        // Any exception from this lookup ends in the catch below.
                        FunPanel tab = OBJDictionary.IEToTab[AppBrowser];
                        if (tab.Handle != FunPanelControls.rootPage)
                        {
                            tab.Text = PublicData.TitelStringSet(Titel);
                            FunPanelControls.ResizePanel();
                            tab.Refresh();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
            }
        }

        // 設定頁面圖示
        public static void UpdateIcon(ApplicationHost AppBrowser, ChromiumWebBrowser browser, string imagePath)
        {
            try
            {
                // A path that does not exist leaves the icon unchanged.
                if (File.Exists(imagePath))
                {
                    if (AppBrowser == null)
                    {
                        FunPanel tab = OBJDictionary.GetWebBrowserFunPanel(browser);
                        if (tab != null)
                        {
                            tab.WebIco = Image.FromFile(imagePath);
                            FunPanelControls.ResizePanel();
                            tab.Refresh();
                        }
                    }
                    else
                    {
                        FunPanel tab = OBJDictionary.GetAppHostFunPanel(AppBrowser);
                        if (tab != null)
                        {
                            tab.WebIco = Image.FromFile(imagePath);
                            FunPanelControls.ResizePanel();
                            tab.Refresh();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if(BoxForm.isDebug)
                {
                    PublicData.LogString(System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Fill docking makes each page cover MainWebPanel completely, so only the frontmost page
        /// is seen.
        /// </summary>
        static GeckoPanel GetPagePanel()
        {
            return new GeckoPanel()
            {
                BackColor = Color.White,
                Dock = System.Windows.Forms.DockStyle.Fill
            };
        }

        /// <summary>
        /// 創作頁面Panel
        /// </summary>
        public static Panel AddBtr()
        {
            // Builds a new borderless, white, fill-docked container and stores it as MainWebPanel.
            MainWebPanel = new Panel();
            MainWebPanel.Padding = new Padding(0);
            MainWebPanel.Margin = new Padding(0);
            MainWebPanel.BackColor = Color.White;
            MainWebPanel.Dock = DockStyle.Fill;
            return MainWebPanel;
        }

        public static Panel AddWebPanel()
        {
            // Does exactly the same as AddBtr, and likewise replaces MainWebPanel.
            MainWebPanel = new Panel();
            MainWebPanel.Padding = new Padding(0);
            MainWebPanel.Margin = new Padding(0);
            MainWebPanel.BackColor = Color.White;
            MainWebPanel.Dock = DockStyle.Fill;
            return MainWebPanel;
        }

        public static void CloseAllWebBrowser()
        {
            try
            {
                // Walks the browsers registered in _WebToPanel and force-closes each one, which in
                // CefSharp skips the page's unload prompts. An exception on one browser ends the
                // loop, so the browsers after it stay open.
                foreach (ChromiumWebBrowser item in OBJDictionary._WebToPanel.Keys)
                {
                    if (item != null)
                    {
                        item.GetBrowser().CloseBrowser(true);
                    }
                }
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
            }
        }
    }
}
