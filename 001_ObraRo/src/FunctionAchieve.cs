/*
 * Carries out the main window's menu actions on the tab that is currently selected.
 * GetCurrentBrowser resolves the selected FunPanel to its browser and stores the kind in the
 * BrowserType field (1 for Chromium, 2 for ApplicationHost). Reload, OpenSubForm,
 * OpenSubFormInGame and FullWebBrowser call it first and then read that field to cast the result
 * and reach the GeckoPanel that holds it. Sub-forms, the full-screen tip and the menu panel are
 * added as child controls over the page or web panel. Logging out clears the saved login, writes a
 * cookie-deletion marker and closes the main form. Full-screen mode hides the taskbar and shows a
 * tip that a background thread schedules for removal after two seconds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;
using CefSharp.WinForms;
using FunClass;
namespace ObraRo
{
    public class FunctionAchieve
    {
        public void SiteBerSet()
        {
        }
        /// <summary>
        /// 登出确认窗口
        /// </summary>
        public void LogoutMessage()
        {
            // Only a Yes answer logs out. No does nothing.
            DialogResult result = MessageBox.Show("是否確定登出？", "ObraRo", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                LogOutDo();
            }
        }
        /// <summary>
        /// 登出程序
        /// </summary>
        public void LogOutDo()
        {
            try
            {
                // Removing user.ini drops the saved login. A "deletecookie" marker file is written
                // in the program's folder with an encoded "1", where BCefSetting.Init reads it at
                // the next start.
                string userFile = PublicData.UserDataDir + "user.ini";
                // File.Delete does not throw when the file is missing, so logging out twice still
                // reaches the marker step.
                File.Delete(userFile);
                // deletecookie
                FileStream fs = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "deletecookie", FileMode.Create);
                StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
                string encoded = FunEncode.EnCdoe("1");
                sw.Write(encoded);
                sw.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
            }
            // This call sits outside the try, so the form closes even if deleting or writing the
            // files failed.
            BoxForm.DirectCloseForm(1);
        }
        /// <summary>
        /// Static, so it is shared by every FunctionAchieve instance. ShowMenuPanel creates it, and
        /// ReSize and Mp_MouseUp use it.
        /// </summary>
        static MenuPanel mp = null;
        /// <summary>
        /// 選單按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        
        private void Mp_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {

                // GetImageRect turns the click point into an item number. 1 opens the member page
                // in a new tab, 2 asks to log out, and any other value is ignored.
                int item = mp.GetImageRect(e.X, e.Y);
                switch (item)
                {
                    case 1: // 會員資料
                        BoxBrowser boxBrowser = new BoxBrowser();

                        // The browser is built and starts loading RootMemberUrl before it is
                        // handed to xCreateNewTabPanel. Null is passed there for the third
                        // argument.
                        ChromiumWebBrowser memberBrowser = boxBrowser.GetBrowser(PublicData.RootMemberUrl,BoxForm.MainForm);
                        memberBrowser.Load(PublicData.RootMemberUrl);
                        FunPanelControls.xCreateNewTabPanel(PublicData.RootMemberUrl, memberBrowser,null);
                        break;
                    case 2:
                        LogoutMessage();
                        break;
                }
            }
        }




        /// <summary>
        /// 視窗大小改變時須實施改變視窗內的物件大小
        /// </summary>
        public static void ReSize()
        {
            try
            {
                // Resizing does nothing until the menu panel and both layout panels exist.
                if (mp != null && BoxForm.AppWebPanel != null && BoxForm.PagePanel != null)
                {
                    int ReWidth = BoxForm.MainForm.Size.Width;
                    // The menu covers the web panel plus the page-tab panel, so its height is
                    // their sum. Nothing happens until ShowMenuPanel has created mp.
                    int ReHeight = BoxForm.AppWebPanel.Size.Height + BoxForm.PagePanel.Size.Height;

                    mp.RefreshDo(ReWidth, ReHeight);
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


        /// <summary>
        /// 顯示選單按鈕
        /// </summary>
        public void ShowMenuPanel()
        {
            int formWidth = BoxForm.MainForm.Size.Width;
            // This is the same height sum that ReSize uses, so the menu panel starts with the size
            // it is later kept at.
            int formHeight = BoxForm.AppWebPanel.Size.Height + BoxForm.PagePanel.Size.Height;
            // Each call replaces mp, so ReSize and the click handler then act only on the newest
            // menu panel.
            mp = new MenuPanel(formWidth, formHeight);
            BoxForm.AppWebPanel.Controls.Add(mp);
            mp.MouseUp += new MouseEventHandler(Mp_MouseUp);
            mp.BringToFront();
        }
        /// <summary>
        /// 在游戏房間內開啟子表單 20200702
        /// </summary>
        /// <param name="url"></param>
        public void OpenSubFormInGame(string url)
        {
            // Unlike OpenSubForm, this does not go through OpenSubFormBr. Opening the same URL
            // again adds another SubForm on top.
            int formWidth = BoxForm.MainForm.Size.Width;
            int formHeight = BoxForm.AppWebPanel.Size.Height + BoxForm.PagePanel.Size.Height;

            GeckoPanel PagePanel = null;
            object CurrentBrowser = GetCurrentBrowser(); 
            if(CurrentBrowser!=null)
            {
                // BrowserType was set by the GetCurrentBrowser call just above. The casts depend
                // on that order.
                if (BrowserType == 1)
                {
                    ChromiumWebBrowser xBrowser = (ChromiumWebBrowser)CurrentBrowser;
                    PagePanel = (GeckoPanel)xBrowser.Parent;
                }
                else if (BrowserType == 2)
                {
                    ApplicationHost xBrowser = (ApplicationHost)CurrentBrowser;
                    PagePanel = (GeckoPanel)xBrowser.Parent;
                }
                if (PagePanel != null)
                {
                    SubForm newform = new SubForm(url, formWidth, formHeight);
                    PagePanel.Controls.Add(newform);
                    newform.Show();
                    newform.BringToFront();
                }
            }
        }
        /// <summary>
        /// Returns false, after bringing the existing form forward, when url is already in
        /// GET_SUBFORM and SUBFORM holds a form for it. Otherwise it records url to panel,
        /// replacing any earlier entry, and returns true. For example, if GET_SUBFORM lists url but
        /// SUBFORM does not, the entry is re-pointed to the new panel and true is returned.
        /// </summary>
        public bool OpenSubFormBr(GeckoPanel panel,string url)
        {
            foreach (string key in OBJDictionary.GET_SUBFORM.Keys)
            {
                if (key.Equals(url))
                {
                    
                    if(OBJDictionary.SUBFORM.ContainsKey(url))
                    {
                        OBJDictionary.SUBFORM[url].BringToFront();
                        return false;
                    }
                }

            }
            OBJDictionary.GET_SUBFORM.Remove(url);
            OBJDictionary.GET_SUBFORM.Add(url, panel);
            return true;
        }

        public void OpenSubForm(int type)
        {
            // For any type other than 6, 7 or 8, url stays null and is passed on as it is.
            string url = null;

            GeckoPanel PagePanel = null;
            object CurrentBrowser = GetCurrentBrowser();
            if (CurrentBrowser != null)
            {
                if (BrowserType == 1)
                {
                    ChromiumWebBrowser xBrowser = (ChromiumWebBrowser)CurrentBrowser;
                    PagePanel = (GeckoPanel)xBrowser.Parent;
                }
                else if (BrowserType == 2)
                {
                    ApplicationHost xBrowser = (ApplicationHost)CurrentBrowser;
                    PagePanel = (GeckoPanel)xBrowser.Parent;
                }
                int formWidth = BoxForm.MainForm.Size.Width;
                int formHeight = BoxForm.AppWebPanel.Size.Height + BoxForm.PagePanel.Size.Height;


                switch (type)
                {
                    case 6:
                        // Each case derives its URL from the current page panel.
                        url = BrowserHtml.GetGiftUrl(PagePanel);
                        break;
                    case 7:
                        url = BrowserHtml.GetServiceUrl(PagePanel);
                        break;
                    case 8:
                        url = BrowserHtml.GetPayUrl(PagePanel);
                        break;
                }
                // The null check comes first, so the GET_SUBFORM registry is only touched when a
                // page panel was found.
                if (PagePanel != null && OpenSubFormBr(PagePanel, url))
                {
                    SubForm newform = new SubForm(url, formWidth, formHeight);
                    PagePanel.Controls.Add(newform);
                    newform.Show();
                    newform.BringToFront();
                }
            }
        }


        /// <summary>
        /// 刪除暫存檔都要做這件工作
        /// </summary>
        public void DeleteCache()
        {
            int formWidth = BoxForm.MainForm.Size.Width;
            // Unlike the sub-forms, this overlay is sized from FunPanelControls.f2 and added to
            // the main form itself, not to a page panel.
            int formHeightSub = FunPanelControls.f2.Size.Height;
            CleanCanche subDelCache = new CleanCanche(formWidth, formHeightSub);
            BoxForm.MainForm.Controls.Add(subDelCache);
            subDelCache.BringToFront();
            subDelCache.Show();
        }

        /// <summary>
        /// 重新載入畫面
        /// </summary>
        public void Reload()
        {
            try 
            {
                object CurrentBrowser = GetCurrentBrowser();

                if (CurrentBrowser != null)
                {
                    if (BrowserType == 1)
                    {
                        ChromiumWebBrowser xBrowser = (ChromiumWebBrowser)CurrentBrowser;
                        // Passing false to Reload lets CefSharp reuse cached content.
                        xBrowser.GetBrowser().Reload(false);

                    }
                    else if (BrowserType == 2)
                    {
                        ApplicationHost xBrowser = (ApplicationHost)CurrentBrowser;
                        // The hosted window's handle is looked up in AppClientId. It is sent the
                        // values "1" and 33 together with this form's handle, passed as they
                        // stand.
                        IntPtr hwnd = FunBrowserHost.AppClientId[xBrowser];
                        xSendMessage data = new xSendMessage();
                        data.send(hwnd, "1", 33, BoxForm.ThisHwnd);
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
        /// <summary>
        /// The tip panel most recently created by FullWebBrowser. TimeStep reads it on a background
        /// thread.
        /// </summary>
        private TipPanel tp;
        /// <summary>
        /// 提示重全屏模式
        /// </summary>
        bool TipPanelThreadRuning = false;
        /// <summary>
        /// Runs on the thread started by ThStart. While one run is waiting, the flag makes any
        /// further call return at once.
        /// </summary>
        public void TimeStep()
        {
            if (TipPanelThreadRuning)
            {
                return;
            }
            TipPanelThreadRuning = true;
            // The tip stays visible for about 2000 ms before its removal is queued.
            Thread.Sleep(2000);
            try
            {  
                if(tp!=null)
                {
                    GeckoPanel panel = (GeckoPanel)tp.Parent;
                    // Removal is marshalled to the UI thread with BeginInvoke. It only happens
                    // when InvokeRequired is true, so a call made on the UI thread itself removes
                    // nothing.
                    if (panel!=null && panel.InvokeRequired)
                    {
                        panel.BeginInvoke(new MethodInvoker(delegate()
                        {
                            panel.Controls.Remove(tp);
                        }));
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
            // The flag is reset after the catch, so an exception does not block later runs.
            TipPanelThreadRuning = false;
        }
        public void ThStart()
        {
            th = new Thread(new ThreadStart(this.TimeStep));
            th.Start();
        }
        static Thread th;
        public void DoMulitiUser()
        {
            // The dialog is modal and is disposed when the using block ends. isMulti is set once
            // it closes, whatever the user chose.
            using (MultiUser subMultiUser = new MultiUser(BoxForm.MainForm.Handle.ToString()))
            {
                subMultiUser.ShowDialog();
            }
            BoxForm.isMulti = true;
        }
        /// <summary>
        /// 全屏檢視
        /// </summary>
        public void FullWebBrowser()
        {
            FunClass.WindowsApi.SetForegroundWindow(BoxForm.MainForm.Handle);
            // TopMost serves as the full-screen flag. If it is already set nothing happens, and
            // FillWebBrowser checks for the opposite.
            if (BoxForm.MainForm.TopMost)
            {
                return;
            }
            BoxForm.MainForm.WindowState = FormWindowState.Maximized;
            
            int hideHeight = 0;
            hideHeight = BoxForm.FPanel.Size.Height + BoxForm.PagePanel.Size.Height;
            // hideHeight is the height of FPanel plus PagePanel. For example, with a 1080 screen,
            // a 1040 working area, FPanel 30 and PagePanel 40: hideHeight is 70, height is 40 + 70
            // = 110, and MaximumSize below allows 1080 + 70 = 1150.
            int height = Screen.PrimaryScreen.Bounds.Size.Height - Screen.PrimaryScreen.WorkingArea.Size.Height+hideHeight;
            BoxForm.MainForm.Padding = new Padding(0);
            BoxForm.MainForm.MaximumSize = new Size(Screen.PrimaryScreen.Bounds.Size.Width, Screen.PrimaryScreen.Bounds.Size.Height + hideHeight);

            FunClass.WindowsApi.HideTaskBar(hideHeight, height, BoxForm.MainForm.Handle);
            BoxForm.MainForm.TopMost = true;

            tp = new TipPanel();
            tp.Size = new Size(200, 50);
            int formWidth = BoxForm.MainForm.Size.Width;
            // Centres the 200-pixel tip 5 pixels from the top. On a 1920-wide form its left edge
            // is (1920 - 200) / 2 = 860.
            tp.Location = new Point((formWidth - tp.Size.Width) / 2, 5);

            GeckoPanel PagePanel = null;
            object CurrentBrowser = GetCurrentBrowser();
            if (CurrentBrowser != null)
            {
                if (BrowserType == 1)
                {
                    ChromiumWebBrowser xBrowser = (ChromiumWebBrowser)CurrentBrowser;
                    PagePanel = (GeckoPanel)xBrowser.Parent;
                }
                else if (BrowserType == 2)
                {
                    ApplicationHost xBrowser = (ApplicationHost)CurrentBrowser;
                    PagePanel = (GeckoPanel)xBrowser.Parent;
                }
                if (PagePanel!=null)
                {
                    PagePanel.Controls.Add(tp);
                    tp.BringToFront();

                    // Starts the two-second removal countdown, then moves focus back to
                    // BoxForm.xBrowser.
                    ThStart();
                    BoxForm.xBrowser.Focus();

                }
            }
        }


        /// <summary>
        /// 全屏檢視回到視窗模式
        /// </summary>
        public void FillWebBrowser()
        {
            if(!BoxForm.MainForm.TopMost)
            {
                return;
            }
            #region 回到預設大小 Back to default size
            // Restores the working-area maximum and the taskbar, and sets a 1280x720 size before
            // maximizing again. Clearing TopMost ends the full-screen state that FullWebBrowser
            // checks.
            BoxForm.MainForm.MaximumSize = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Size;
            FunClass.WindowsApi.ShowTaskBar(BoxForm.MainForm.Handle);
            BoxForm.MainForm.Padding = new Padding(1);
            BoxForm.MainForm.Size = new Size(1280, 720);
            BoxForm.MainForm.WindowState = FormWindowState.Maximized;
            BoxForm.MainForm.TopMost = false;
            #endregion
        }

        /// <summary>
        /// 取得目前顯示的視窗
        /// </summary>
        /// <returns>根據輸出的Type 判斷 null表示不是Browser</returns>
        int BrowserType;
        public object GetCurrentBrowser()
        {
            try
            {
                FunPanel CurrentPage = FunPanelControls.SelectPage;

                // Any type other than 1 or 2 makes the method return null. An exception is logged
                // and also gives null.
                BrowserType = OBJDictionary.GetBrowserType(CurrentPage);

                
                if (BrowserType == 1)
                {
                    return OBJDictionary.GetWebBrowser(CurrentPage);
                } 
                else if (BrowserType == 2)
                {
                    return OBJDictionary.GetAppHost(CurrentPage);
                }            
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
            }
            return null;
        }
    }
}
