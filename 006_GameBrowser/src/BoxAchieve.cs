/*
 * Implements the assistant's window actions for the main game browser: hotkey fullscreen and
 * restore, mute, the overlay menu, the logout prompt and in-window sub pages. Global key-up events
 * reach KeyFollow only when the focused control is the browser named BoxBrowser.BrowserId.
 * Fullscreen and restore both read MainForm.TopMost as the fullscreen flag, so the two must stay
 * paired. Entering fullscreen shows a tip panel that a background thread removes two seconds later
 * via BeginInvoke. Sub pages are tracked by URL in OBJDictionary, so reopening one that is already
 * shown brings it forward instead of adding a duplicate.
 */
using FunClass;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

namespace GameBrowser
{
    /// <summary>
    /// 用户自定义功能
    /// </summary>
  public  class BoxAchieve
    {
        /// <summary>
        /// Static, so Mp_MouseUp hit-tests the menu panel created most recently by any instance.
        /// </summary>
        private static MenuPanel mp = null;
        /// <summary>
        /// Tip panel from the latest FullWebBrowser call; TimeStep removes whatever this refers to
        /// when its wait ends.
        /// </summary>
        private TipPanel tp = null;
        /// <summary>
        /// Guards TimeStep so that a second timer thread returns at once while another is still
        /// waiting.
        /// </summary>
        private bool TipPanelThreadRuning = false;
        private static Thread th = null;
        /// <summary>
        /// 追踪软件调节声音
        /// </summary>
        public void FollowVolume()
        {
            Volume2 volume = new Volume2();
            try
            {
                // Any exception from reading the game process volume is swallowed here.
                volume.GetCurrVolume(GameBrowser.procHeard);
            }
            catch { }
        }
        #region 追踪软件调节声音 键盘劫持
        /// <summary>
        /// 追踪软件调节声音 键盘劫持
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void KeyPassHock_GlobalKeyUp(object sender, KeyPassHock.KeyEventArgs e)
        {
            // Keys pressed while another control has focus are ignored, so the hotkeys act only
            // while the game browser is focused.
            string name = GetFocusedCtrlName();
            if (name == null) { return; }
            if (name.Equals(BoxBrowser.BrowserId))
            {
                KeyFollow(e.Keys.ToString());
            }
        }

        public string GetFocusedCtrlName()
        {
            // Returns null when nothing is focused, the focused control has no name, or the lookup
            // throws; the caller treats null as no match.
            Control ctrl = null;
            try
            {
                ctrl = WindowsApi.GetFocusedControl();
                if (ctrl == null) { return null; }
                if (ctrl.Name == null) { return null; }
            }
            catch { return null; }
            return ctrl.Name;
        }


        public void KeyFollow(string keycode)
        {
            // keycode is the Keys enum name, e.g. "F12": F12 restores the window, F9 goes
            // fullscreen, F6 calls MuteSetting on the game process, F5 and F7 return without
            // action, and any other key is ignored.
            if (keycode.Equals("F12"))
            {
                FillWebBrowser();
                return;
            }
            if (keycode.Equals("F9"))
            {
                FullWebBrowser();
                return;
            }
            if (keycode.Equals("F5"))
            {
                return;
            }
            if (keycode.Equals("F7"))
            {
                return;
            }
            if (keycode.Equals("F6"))
            {
                Volume2 volume = new Volume2();
                volume.MuteSetting(GameBrowser.procHeard);
                return;
            }
        }
        #endregion

        #region  打开子窗口
        /// <summary>
        /// 游戏助手菜单中的窗口打开 6:礼包、7:客服、8:充值
        /// </summary>
        /// <param name="type"></param>
       public void OpenSubForm(int type)
        {
            // Only 6, 7 and 8 map to a URL; any other value leaves url null.
            string url = null;
            switch (type) 
            {
                case 6://礼包
                    url = BrowserHtml.GetGiftUrl(GameBrowser.MainWebPanel);
                    break;
                case 7://客服
                    url = BrowserHtml.GetServiceUrl(GameBrowser.MainWebPanel);
                    break;
                case 8://充值
                    url = BrowserHtml.GetPayUrl(GameBrowser.MainWebPanel);
                    break;
                default:
                    break;
            }

            // A new SubForm is created only when OpenSubFormBr has registered the URL; otherwise
            // the existing form was brought forward.
            if (OpenSubFormBr(GameBrowser.MainWebPanel , url)) {
             
                int width = GameBrowser.MainForm.Size.Width;
                int height = GameBrowser.HeardPanel.Size.Height;
                // SubForm receives the main form's width and the header panel's height.
                SubForm subForm = new SubForm(url, width, height);
                GameBrowser.MainWebPanel.Controls.Add(subForm);
                subForm.Show();
                subForm.BringToFront();
            }
        }

        public void OpenMemberWeb()
        {
            if (OpenSubFormBr(GameBrowser.MainWebPanel, PublicData.RootMemberUrl))
            {
                int width = GameBrowser.MainForm.Size.Width;
                int height = GameBrowser.HeardPanel.Size.Height;
                SubForm subForm = new SubForm(PublicData.RootMemberUrl, width, height);
                GameBrowser.MainWebPanel.Controls.Add(subForm);
                subForm.Show();
                subForm.BringToFront();
            }
        }

        /// <summary>
        /// Returns false and raises the existing form when the URL is a key of GET_SUBFORM and also
        /// has a form in SUBFORM; otherwise records panel under the URL and returns true so the
        /// caller creates the form.
        /// </summary>
        public bool OpenSubFormBr(Panel panel, string url)
        { 
            foreach(var item in OBJDictionary.GET_SUBFORM.Keys) {
                if (item.Equals(url))
                {
                    if (OBJDictionary.SUBFORM.ContainsKey(url))
                    {
                        OBJDictionary.SUBFORM[url].BringToFront();
                        return false;
                    }
                }
            }
            // Remove followed by assignment replaces any older entry for a URL whose form is no
            // longer in SUBFORM.
            OBJDictionary.GET_SUBFORM.Remove(url);
            OBJDictionary.GET_SUBFORM[url] = panel;
            return true;
        } 
        #endregion

        #region 游戏助手 菜单
        /// <summary>
        /// 游戏助手 菜单
        /// </summary>
        public void ShowMenuPanel()
        {

            int width = GameBrowser.MainWebPanel.Size.Width;
            // The menu spans the web panel's width and the combined height of the header and web
            // panels.
            int height = GameBrowser.HeardPanel.Size.Height + GameBrowser.MainWebPanel.Size.Height;
            // Each call adds a new MenuPanel, and the static mp then points at the newest one.
            mp = new MenuPanel(width, height);
            GameBrowser.MainWebPanel.Controls.Add(mp);
            mp.MouseUp += Mp_MouseUp;
            mp.BringToFront();
        }

        private void Mp_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // GetImageRect maps the click point to an item: 1 opens the member page, 2 asks to
                // log out, and any other value does nothing.
                int state = mp.GetImageRect(e.X , e.Y);
                switch (state) { 
                    case 1:
                        OpenMemberWeb();
                        break;
                    case 2:
                        LogoutMessage();
                        break;
                    default:
                        break;
                } 
            }
        } 
        #endregion

        #region 登出和注销客户端提示
        /// <summary>
        /// 登出和注销客户端提示
        /// </summary>
        public void LogoutMessage() {
            DialogResult result = MessageBox.Show("是否確定登出並關閉本視窗？", "Pellarel Box", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                // The form is closed through StaticCloseFormMessage only after the user answers
                // Yes.
                GameBrowser.StaticCloseFormMessage();
            }
        } 
        #endregion

        #region 全屏
        public void FullWebBrowser() {

            //窗口置前
            WindowsApi.SetForegroundWindow(GameBrowser.MainForm.Handle);

            // TopMost doubles as the fullscreen flag, so pressing F9 again while in fullscreen
            // does nothing.
            if (GameBrowser.MainForm.TopMost)
            {//已是全屏状态
                return;
            }
            
            GameBrowser.MainForm.WindowState = FormWindowState.Maximized;
 
            // hideHeight is the height of FPanel plus the header panel, the strip to be pushed off
            // screen.
            int hideHeight = GameBrowser.FPanel.Size.Height  + GameBrowser.HeardPanel.Size.Height;


            // Taskbar height plus hideHeight; e.g. a 1080 screen with a 1040 working area and
            // hideHeight 60 gives 40 + 60 = 100.
            int height = Screen.PrimaryScreen.Bounds.Size.Height - Screen.PrimaryScreen.WorkingArea.Size.Height + hideHeight;

            GameBrowser.MainForm.Padding = new Padding(0, 0, 0, 0);
            // Raising MaximumSize by hideHeight above the screen height lets the form grow taller
            // than the screen.
            GameBrowser.MainForm.MaximumSize = new Size(Screen.PrimaryScreen.Bounds.Size.Width, Screen.PrimaryScreen.Bounds.Size.Height + hideHeight);

            //隐藏底部任务栏
            WindowsApi.HideTaskBar(hideHeight, height, GameBrowser.MainForm.Handle);

            //窗体最上面显示
            GameBrowser.MainForm.TopMost = true;

            tp = new TipPanel();
            tp.Size = new Size(200,50); 
             
            int width = GameBrowser.MainForm.Size.Width ;

            // Centered horizontally, 5 pixels from the top: a form 1920 wide gives x = (1920 -
            // 200) / 2 = 860.
            tp.Location = new Point( (width - tp.Size.Width) / 2, 5);

            GameBrowser.MainWebPanel.Controls.Add(tp);
            tp.BringToFront();

            // Removal runs on a worker thread, so the two-second wait does not block the UI.
            ThStart();
        }
        public void TimeStep() {
            // A call made while another thread is waiting returns at once; the waiting thread
            // later removes the tip panel that tp refers to at that point.
            if (TipPanelThreadRuning) { return; }
            TipPanelThreadRuning = true;
            Thread.Sleep(2000);

            try
            {
                if (tp != null)
                {
                    // Removal is posted to the UI thread through the parent panel; a tip panel
                    // with no parent is left alone.
                    Panel panel = (Panel)tp.Parent;
                    if (panel != null) {
                        if (panel.InvokeRequired)
                        {
                            panel.BeginInvoke(new MethodInvoker(() =>
                            { panel.Controls.Remove(tp);}));
                        }
                    }
                }
            }
            catch { }
            TipPanelThreadRuning = false;
        }

        public void ThStart() {
            th = new Thread(TimeStep);
            th.Start();
        }
        //还原设置
        public void FillWebBrowser() {
            // Acts only when TopMost marks the window as fullscreen.
            if (!GameBrowser.MainForm.TopMost)
            {
                return;
            }
            // The size cap goes back to the working area, undoing the enlarged limit set for
            // fullscreen.
            GameBrowser.MainForm.MaximumSize = Screen.PrimaryScreen.WorkingArea.Size;

            //显示底部任务栏
            WindowsApi.ShowTaskBar(GameBrowser.MainForm.Handle);

            GameBrowser.MainForm.Padding = new Padding(1, 1, 1, 1);
            GameBrowser.MainForm.Size = new Size(1280, 720);
            GameBrowser.MainForm.WindowState = FormWindowState.Maximized;
            // Clearing TopMost last marks the window as restored, which lets the next F9 enter
            // fullscreen again.
            GameBrowser.MainForm.TopMost = false;
        }

        #endregion
    } 
}
