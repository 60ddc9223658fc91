/*
 * Sets up and services the main browser window. FormSetting first keeps the form hidden with
 * opacity 0 and no taskbar entry; SettingShowBox later shows it maximized, adds the logo and the
 * three content panels, and opens the home-page tab. The static logoBox made there is shared with
 * DownloadUserImageComplete, which swaps in the downloaded user picture, so SettingShowBox must
 * run first. A global key hook is attached when the form is restored or maximized and detached
 * when it is minimized; while attached, keys pressed in a browser are routed through KeyFollow.
 * DirectorySet prepares the log and data folders.
 */
using CefSharp;
using CefSharp.WinForms;
using FunClass;
using ObraRo.Class.UserControlPackage.SetControls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ObraRo
{
    class RootFormTools
    {
       

        xSendMessage xs;

        /// <summary>
        /// Loaded once for each instance and used as the form background by FormSetting.
        /// </summary>
        public Bitmap FormBackgroundImage = new Bitmap(PublicData.ResourcesPath + "rootpanelBG.png");

        public RootFormTools()
        {
            xs = new xSendMessage();
        }

        #region 窗体实用方法
        /// <summary>
        /// debug专用新建标签页
        /// </summary>
        /// <param name="URL"></param>
        public static void StartDebugLoading(string URL)
        {
            // Builds a CefSharp browser parented to the main form and puts it in a new tab, the
            // same path StartPage.isOpenPage takes for non-helper links.
            BoxBrowser boxBrowser = new BoxBrowser();
            ChromiumWebBrowser browser = boxBrowser.GetBrowser(URL, BoxForm.MainForm);
            FunPanelControls.xCreateNewTabPanel(URL, browser, null);
        }
        private static DebugBox thisDebugForm = null;
        public static void ShowDebugBox()
        {
            // Each call creates and shows a new DebugBox and overwrites the stored reference.
            thisDebugForm = new DebugBox();
            thisDebugForm.Show();
        }
        #endregion

        #region 窗体样式
        /// <summary>
        /// Loaded once for the class and shown as the default logo until DownloadUserImageComplete
        /// replaces it.
        /// </summary>
        static System.Drawing.Image u_photo = System.Drawing.Image.FromFile(PublicData.ResourcesPath + "m.png");
        public System.Windows.Forms.Form SettingShowBox(ChromiumWebBrowser xBrowser, xPanel PagePanel,  Panel AppWebPanel, Panel FPanel, Form boxform)
        {

            // Stored in the static field so the download-completed handler can change its image
            // later; a further call replaces that reference.
            logoBox = new PictureBox();
            logoBox.Image = u_photo;
            logoBox.SizeMode = PictureBoxSizeMode.StretchImage;
            logoBox.Size = new Size(50, 50);
            logoBox.Padding = new Padding(1);
            logoBox.Margin = new Padding(1);
            logoBox.Location = new Point(2, 2);
            boxform.Controls.Add(logoBox);

            FunctionPanel.UserId = AppControls.UserId;
            // The "quick" type is rewritten in AppControls itself, so the new label outlives this
            // display string.
            if (AppControls.UserType == "quick") {
                AppControls.UserType = "Pellarel";
            }
            FunctionPanel.UserName = PublicData.UserString(AppControls.UserName,30)+"(" + AppControls.UserType + ")";
            // The user icon is fetched only when iCon has more than two characters; otherwise the
            // default logo stays.
            if (AppControls.iCon != null && AppControls.iCon.Length > 2)
            {
                DownloadAnycs.GetUserIcon(AppControls.iCon);
            }

            // Reverses FormSetting's hidden state. WinForms clamps Opacity to 1.0, so 100 means
            // fully opaque.
            boxform.ShowInTaskbar = true;
            boxform.WindowState = FormWindowState.Maximized;
            boxform.Opacity = 100;


            boxform.MinimumSize = new Size(1024, 720); //最小值
            // In WinForms a later-added control sits behind an earlier one, so this order sets the
            // panels' z-order.
            boxform.Controls.Add(AppWebPanel);//主窗体內嵌應用
            boxform.Controls.Add(FPanel);//主窗体首頁
            boxform.Controls.Add(PagePanel);//主窗体瀏覽器

            // The first tab opens GetAppConfig.Index in the browser the caller supplies.
            FunPanelControls.xCreateNewTabPanel(GetAppConfig.Index, xBrowser, null);//首頁開一個FUNBROWSER標籤：

            return boxform;

        }

        private static PictureBox logoBox;
        /// <summary>
        /// Runs when the user-icon download finishes and shows xz.png from the user data folder. A
        /// read failure is logged only in debug mode and the old picture stays, but Refresh still
        /// runs, so logoBox must already exist.
        /// </summary>
        public static void DownloadUserImageComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Image img = Image.FromFile(PublicData.UserDataDir + "xz.png");
                logoBox.Image = img;
            }
            catch (Exception err)
            {
                if (BoxForm.isDebug) {
                    PublicData.LogString(MethodBase.GetCurrentMethod() + " " + err);
                }
            }
            logoBox.Refresh();
        }

        public Label ShowTip(string value, int w, int h, Label TipLabel, Form boxform)
        {
            // The label is the measured text plus 20 pixels each way. x is 310 pixels in from the
            // form's right edge plus w, and the top is h minus 11; for example, a form 1280 wide
            // with w = 40 gives x = 1010.
            Point len = WindowsApi.GetTextLength(value, FunPanel.PageFont);
            int x = (boxform.Size.Width - 310) + w;
            int y = (boxform.Size.Height);
            TipLabel.Size = new Size(len.X + 20, len.Y + 20);
            TipLabel.Text = value;
            TipLabel.Location = new Point(x, h - 11);
            TipLabel.BringToFront();
            TipLabel.Visible = true;
            return TipLabel;
        }
        public Label HideTip(Label TipLabel) {
            TipLabel.Text = "";
            TipLabel.Visible = false;
            return TipLabel;
        }
        public Label GetTipLabel(Label TipLabel) {
            // Builds a new hidden, borderless label with centred white text on blue, which ShowTip
            // later fills, sizes and places.
            Label label = new Label();
            label.Visible = false;
            label.Font = FunPanel.PageFont;
            label.BorderStyle = BorderStyle.None;
            label.ForeColor = PublicData.HexColor("FFFFFF");
            label.BackColor = PublicData.HexColor("#3e77e0");
            label.Padding = new Padding(0);
            label.Margin = new Padding(0);
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            return label;
        }


        /// <summary>
        /// 窗口屬性設置功能
        /// </summary>
        /// <param name="boxform">窗體對象</param>
        /// <returns></returns>
        public System.Windows.Forms.Form FormSetting(Form boxform)
        {
            boxform.BackColor = PublicData.HexColor("#3e77e0");
            // Opacity 0 and no taskbar entry keep the form invisible until SettingShowBox reveals
            // it.
            boxform.Opacity = 0;
            boxform.ShowInTaskbar = false;
            boxform.BackgroundImage = FormBackgroundImage;
            boxform.BackgroundImageLayout = ImageLayout.None;
            // Size is limited to between 1024 by 720 and the primary screen's working area.
            boxform.MaximumSize = Screen.PrimaryScreen.WorkingArea.Size; //最大值
            boxform.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            boxform.AutoScaleMode = AutoScaleMode.Font;
            boxform.Padding = new Padding(1);
            boxform.MinimumSize = new Size(1024, 720); //最小值
            // Each call adds another subscription, so calling FormSetting twice on one form runs
            // _Resize twice per resize.
            boxform.Resize += _Resize;
            boxform.Icon = PublicData.IconImage;
            return boxform;

        }

        public static int Debugcount = 1;
        /// <summary>
        /// 窗口事件設置
        /// </summary>
        private void _Resize(object sender, EventArgs e)
        {
            // Relayout errors are caught and logged only in debug mode, so SendToAllFunBrowser
            // still runs after a failure.
            try
            {
                FunPanelControls.ResizePanel(null);
                FunctionAchieve.ReSize();
            }
            catch (Exception err)
            {
                if (BoxForm.isDebug) {
                    PublicData.LogString(MethodBase.GetCurrentMethod() + " " + err);
                }
            }

            FunBrowserHost.SendToAllFunBrowser();//通知其他FUN窗體改變窗體大小
        }
        /// <summary>
        /// 微軟獨有音量與程序同步改變
        /// </summary>
        public void FollowVolume()
        {
            // Errors while reading the volume for BoxForm.procHeard are swallowed and logged only
            // in debug mode.
            Volume2 volume = new Volume2();
            try
            {
                volume.GetCurrVolume(BoxForm.procHeard);
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {

                    PublicData.LogString(MethodBase.GetCurrentMethod() + " " + ex);
                }

            }
        }

        #endregion

        #region TAB标签页对象迁转
        /// <summary>
        /// 控制热键操作
        /// </summary>
        public void KeyPassHock_GlobalKeyUp(object sender, KeyPassHock.KeyEventArgs e)
        {

            // Keys are handled only while the focused control's name equals BoxBrowser.BrowserId.
            // F3 opens the debug box only when GetAppConfig.isInternalIP is true, and every other
            // key goes to KeyFollow.
            string focusedName = GetFocusedCtrlName();
            if (focusedName == null)
            {
                return;
            }
            if (focusedName.Equals(BoxBrowser.BrowserId)) //判断控件是否是浏览器
            {

                if (e.Keys.ToString().Equals("F3"))
                {
                    if (GetAppConfig.isInternalIP())
                    {
                        RootFormTools.ShowDebugBox();
                    }
                }
                else
                {
                    KeyFollow(e.Keys.ToString());
                }
            }
        }
        /// <summary>
        /// 获取得焦点控件 控件为NULL 退出
        /// </summary>
        public string GetFocusedCtrlName()
        {
            // Returns null when nothing has focus, when the focused control has no name, or when
            // the lookup throws, so callers need only a null check.
            Control focused = null;
            try
            {
                focused = WindowsApi.GetFocusedControl();
                if (focused == null)
                {
                    return null;
                }
                if (focused.Name == null)
                {
                    return null;
                }
            }
            catch (Exception err)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(System.Reflection.MethodBase.GetCurrentMethod() + " " + err);
                }
                return null;
            }
            return focused.Name;
        }
        /// <summary>
        /// Key功能对应
        /// </summary>
        public void KeyFollow(string keycode)
        {

            // Matches the key's ToString name. F12, F9, F5, F7, F6 and F1 each trigger one action,
            // and any other key does nothing. F6 calls MuteSetting on a new Volume2 for
            // BoxForm.procHeard.
            if (keycode.Equals("F12"))
            {
                BoxForm.FAchieve.FillWebBrowser();
            }
            else if (keycode.Equals("F9"))
            {
                BoxForm.FAchieve.FullWebBrowser();
            }
            else if (keycode.Equals("F5"))
            {

                BoxForm.FAchieve.Reload();

            }
            else if (keycode.Equals("F7"))
            {
                BoxForm.InitNotify();
            }
            else if (keycode.Equals("F6"))
            {
                Volume2 volume = new Volume2();
                volume.MuteSetting(BoxForm.procHeard);
            }
            else if (keycode.Equals("F1"))
            {
                BoxForm.FAchieve.DoMulitiUser();
            }

        }
        public void BoxFormDeactivate(object sender, EventArgs e)
        {//窗体失去焦点

            // The cast requires the handler to be attached to a Form.
            Form form = (Form)sender;

            // Unhooks only when minimized and only while the hook is on, so each unsubscribe pairs
            // with an earlier subscribe.
            if (form.WindowState == FormWindowState.Minimized)
            {
                if (KeyPassHock.Enabled)
                {
                    KeyPassHock.Enabled = false;
                    KeyPassHock.GlobalKeyDown -= new EventHandler<KeyPassHock.KeyEventArgs>(this.KeyPassHock_GlobalKeyUp);
                }
            }
        }
        public void BoxFormSizeChanged(object sender, EventArgs e)
        {
            Form form = (Form)sender;
            // Hooks on restore or maximize only if the hook is off, so repeated size changes do
            // not add duplicate handlers.
            if (form.WindowState == FormWindowState.Maximized || form.WindowState == FormWindowState.Normal)
            {
                if (!KeyPassHock.Enabled)
                {
                    KeyPassHock.Enabled = true;
                    KeyPassHock.GlobalKeyDown += new EventHandler<KeyPassHock.KeyEventArgs>(this.KeyPassHock_GlobalKeyUp);
                }
            }
        }
        #endregion

        #region 文件下载

        /// <summary>
        /// 初始化文件夹
        /// </summary>
        public static void DirectorySet()
        {
            // Each folder is created only when missing, and CreateDirectory also builds missing
            // parent folders. Old logs are pruned only after the log folder exists.
            if (!Directory.Exists(PublicData.LogPath))
            {
                Directory.CreateDirectory(PublicData.LogPath);
            }
            if (!Directory.Exists(PublicData.UserDataDir))
            {
                Directory.CreateDirectory(PublicData.UserDataDir);
            }
            if (!Directory.Exists(PublicData.SaveDataDir + "\\ico\\"))
            {
                Directory.CreateDirectory(PublicData.SaveDataDir + "\\ico\\");
            }
            if (!Directory.Exists(Login.FilePath))
            {
                Directory.CreateDirectory(Login.FilePath);
            }
            if (!Directory.Exists(PublicData.LogPath))
            {
                Directory.CreateDirectory(PublicData.LogPath);
            }
            PublicData.deleteOldLog();
        }
        #endregion
    }//end class
}
