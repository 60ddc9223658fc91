/*
 * Runs the borderless login window, which first shows a local loading page in a WinForms
 * WebBrowser. When the server-config and login-data checks call back, it either drives an
 * automatic login or swaps in a Chromium browser on the login URL. LoginBrowser builds that
 * Chromium control. On each address change and frame load, it reads all cookies and hands them to
 * LoginCookieCheck. Finding both skey and authcode counts as logged in: the session values are
 * stored, the account is saved, and Login opens the box window. Nearly all state is static and
 * tied to the last constructed Login, and other threads reach the UI through BeginInvoke on
 * thisForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using FunClass;
using CefSharp;
using CefSharp.WinForms;
using System.Drawing;

namespace ObraRo
{
    public class Login : Form
    {

        public static string FilePath = PublicData.UserDataDir;
        /// <summary>
        /// The two parts are joined with no separator, so PublicData.UserDataDir must end with one
        /// for user.ini to land inside that directory.
        /// </summary>
        public static string FileFullPath = FilePath + "user.ini";

      
        public static string downloadHtml = PublicData.ResourcesPath + "\\html\\download.html"; 

        /// <summary>
        /// ReleaseCapture followed by WM_SYSCOMMAND with SC_MOVE + HTCAPTION (0xF010 + 0x0002 =
        /// 0xF012) makes Windows start a window drag as if the title bar had been grabbed. This is
        /// how the borderless form is moved by its header.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;
        /// <summary>
        /// OR-ed into the window style in CreateParams so the borderless form can still be
        /// minimized.
        /// </summary>
        private const int WS_MINIMIZEBOX = 0x00020000;// Winuser.h中定义
        private const int WS_SYSMENU = 0x00080000;

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Set in the constructor; every static method here acts on this form, not on a passed
        /// instance.
        /// </summary>
        public static Form thisForm;
        public static System.Windows.Forms.ProgressBar progressBar;
        public static System.Windows.Forms.ProgressBar LoadprogressBar;
        private string htmlresPath = PublicData.ResourcesPath + "\\html\\loading.html";
        private static HeardPanel Hcont;
        /// <summary>
        /// Created at construction on about:blank, but added to browserPanel only when the login
        /// page replaces the loading page.
        /// </summary>
        public static CefSharp.WinForms.ChromiumWebBrowser xBrowser;
        /// <summary>
        /// Shows local pages (loading.html, then xlogin.html during auto login) and is removed from
        /// browserPanel once xBrowser takes its place.
        /// </summary>
        public static FunWebBrowser IBrowser;
        private static Panel browserPanel;
        /// <summary>
        /// Stays null until AutoLoginStart creates it.
        /// </summary>
        private static ProgressIndicator progressIndicator;

        public Login() //主窗口构造函数
        {
            this.InitializeComponent();
            // Reduces flicker while browserPanel and the header repaint during the resizes below.
            this.DoubleBuffered = true;
            thisForm = this;
            Icon = PublicData.IconImage;
            BackColor = PublicData.HexColor("#3e77e0");
            Name = "QET-098-ZXC-0IUTY";
            Shown += Login_Show;
            Closing += new CancelEventHandler(this_Closing);

            IBrowser = new FunWebBrowser();
            IBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            IBrowser.ScriptErrorsSuppressed = true;
            IBrowser.IsWebBrowserContextMenuEnabled = false;
            IBrowser.AllowWebBrowserDrop = false;
            IBrowser.Url = new Uri(Path.Combine(PublicData.ResourcesPath, "html\\loading.html"));

            LoginBrowser loginBrowser = new LoginBrowser();
            // The real login address comes from GetAppConfig.LoginURL, so the control starts blank
            // and is loaded later by whichever path shows the login page.
            xBrowser = loginBrowser.GetBrowser("about:blank", thisForm);
            xBrowser.Name = "ERTY-009876-QAWZH-09871";
            xBrowser.BackColor = PublicData.HexColor("#3e77e0");

            browserPanel = new Panel();
            browserPanel.BackColor = PublicData.HexColor("#3e77e0");
            browserPanel.Dock = System.Windows.Forms.DockStyle.Fill;

            progressBar = new System.Windows.Forms.ProgressBar();
            progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            progressBar.Name = "progressBar1";
            progressBar.TabIndex = 0;
            progressBar.Visible = false;

            browserPanel.Controls.Add(IBrowser);
            this.Controls.Add(browserPanel);
            thisForm.Controls.Add(progressBar);

            // The header panel is the only drag handle of the borderless window; its mouse events
            // are wired just below.
            Hcont = new HeardPanel(thisForm);

            //控件加载事件 - 窗口拖动
            Hcont.MouseDown += new System.Windows.Forms.MouseEventHandler(Heard_MouseDown);
            Hcont.MouseUp += new System.Windows.Forms.MouseEventHandler(Heard_MouseUp);
            this.Controls.Add(Hcont);
            BoxForm.isRuning = false;
           

            //开启线程,验证目录建立情况
            Thread tThread = new Thread(new ThreadStart(RootFormTools.DirectorySet));
            // The directory check runs on its own thread and nothing here waits for it, so the
            // constructor goes on at once.
            tThread.Start();

            //获取服务器APP配置文件
            // Its answer comes back through BeginInvoke, which needs this window's handle: made here,
            // before the fetch starts, so that a quick answer is not dropped.
            CreateHandle();
            GetAppConfig tAppCfg = new GetAppConfig();
            // The methods below read GetAppConfig.LoginURL, so they only make sense after this
            // config fetch has produced it.
            tAppCfg.start();

            // Deactivate and SizeChanged work as a pair: minimizing turns the global key hook off,
            // and restoring or maximizing turns it back on. CloseLoginForm and OpenBox remove both
            // handlers again.
            thisForm.Deactivate += new System.EventHandler(thisForm_Deactivate);
            thisForm.SizeChanged += new System.EventHandler(thisForm_SizeChanged);

        }

        /// <summary>
        /// Starts an update check through CheckUpdate; nothing in this class calls it.
        /// </summary>
        public static void StartCheckUPDATE()
        {
            CheckUpdate tCheck = new CheckUpdate();
            tCheck.Start();
        }


        #region 窗口 - 拖动事件
        ////窗口拖动
        private void Heard_MouseUp(object sender, MouseEventArgs e)
        {
            // isLoadPellarelDomain is set to true by OnBrowserAddressChanged when the browser
            // leaves the domains GetPellarelDomain accepts. In that state, releasing the mouse on
            // the header closes the login form instead of reloading.
            if (PublicData.isLoadPellarelDomain)
            {
                DirectCloseForm(0, null);
                return;
            }
            xBrowser.Load(GetAppConfig.LoginURL);
            // Resets to the login layout. On a 1920x1080 screen, the form is placed at
            // ((1920-600)/2, (1080-550)/2) = (660, 265).
            thisForm.Size = new Size(600, 550);           
            int center_height;
            int center_width;
            
            center_height = (Screen.PrimaryScreen.Bounds.Height - thisForm.Size.Height) / 2;
            center_width = (Screen.PrimaryScreen.Bounds.Width - thisForm.Size.Width) / 2;            
            thisForm.Location = new Point(center_width, center_height);
            browserPanel.Refresh();
            return;
        }

        public static void thisForm_Deactivate(object sender, System.EventArgs e)
        {
            Form tForm = (Form)sender;
            
            // The hook is turned off only when the window is both minimized and the hook is on, so
            // the -= below removes a handler that was actually added.
            if (tForm.WindowState == System.Windows.Forms.FormWindowState.Minimized
                    && KeyPassHock.Enabled)
            {
                 KeyPassHock.Enabled = false;
                 KeyPassHock.GlobalKeyUp -= new EventHandler<KeyPassHock.KeyEventArgs>(KeyPassHock_GlobalKeyUp);
            }
        }

        private static void KeyPassHock_GlobalKeyUp(object sender, KeyPassHock.KeyEventArgs e)
        {
            Control focusedControl = null;
            try
            {
                // The focused control is looked up each time, and any failure or nameless control
                // simply ignores the key.
                focusedControl = WindowsApi.GetFocusedControl();
                if (focusedControl == null) { return; }
                if (focusedControl.Name == null) { return; }
            }
            catch (Exception ex)
            {
                if(BoxForm.isDebug) { PublicData.LogString(MethodBase.GetCurrentMethod() + " " + ex);  }
                return;
            }
              
            // Only F5 pressed while the Chromium control (matched by the Name given to it in the
            // constructor) has focus reloads the page; every other key is ignored.
            if (focusedControl.Name.Equals(xBrowser.Name) && e.Keys.ToString() == "F5")
            {  
                        xBrowser.GetBrowser().Reload();             
            }

        }

        public static void thisForm_SizeChanged(object sender, System.EventArgs e)
        {
            Form tForm = (Form)sender;
            if (tForm.WindowState == System.Windows.Forms.FormWindowState.Maximized | tForm.WindowState == System.Windows.Forms.FormWindowState.Normal)
            {
                // The Enabled check keeps the handler from being added twice. For example, after a
                // minimize has turned the hook off, restoring adds it back exactly once.
                if (!KeyPassHock.Enabled)
                {
                    KeyPassHock.Enabled = true;
                    KeyPassHock.GlobalKeyUp += new EventHandler<KeyPassHock.KeyEventArgs>(KeyPassHock_GlobalKeyUp);
                }
            }
        }

        public void ShowWindows()
        {
            // Called from WndProc when WindowsApi.WM_MY_MSG arrives; the window is shown and
            // brought forward only if StartPage.ShowWindows returns true.
            if (StartPage.ShowWindows())
            {
                WindowsApi.ShowWindow(this.Handle, 1);
                WindowsApi.SetForegroundWindow(this.Handle);
            }
        }

        private void Login_Show(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Called from LoginBrowser's loading-state handler through BeginInvoke; AutoLoginStart
        /// must already have created progressIndicator.
        /// </summary>
        public static void showHeidLoadprogressBar(bool show)
        {
            if (show)
            {
                progressIndicator.Visible = true;
            }
            else
            {
                progressIndicator.Visible = false;
            }
           
        } 

        /// <summary>
        /// 如果存在自动登陆标识 会调用此函数
        /// </summary>
        public static void AutoLoginStart(string cver)
        {         
            Label versionLabel = new Label();
            versionLabel.Dock = DockStyle.Bottom;
            versionLabel.BackColor = PublicData.HexColor("#3e77e0");
            versionLabel.ForeColor = PublicData.HexColor("#FFFFFF");
            versionLabel.Text = " Version : " + cver;

            // The spinner is centred vertically in the header at x = 2. A 40-pixel header with a
            // 20-pixel indicator gives y = (40-20)/2 = 10.
            progressIndicator = BoxProgress.GetProgressIndicator();
            
            progressIndicator.Location = new Point(2, (Hcont.Size.Height - progressIndicator.Size.Height) / 2);
            progressIndicator.CircleColor = PublicData.HexColor("#999999");           
            progressIndicator.Visible = false;
            // Started while hidden, so it is already animating whenever showHeidLoadprogressBar
            // makes it visible.
            progressIndicator.Start();

            Hcont.Controls.Add(progressIndicator);
            thisForm.Controls.Add(versionLabel);
                        
            thisForm.Size = new Size(600, 550);
            int center_height = (Screen.PrimaryScreen.Bounds.Height - thisForm.Size.Height) / 2;
            int center_width = (Screen.PrimaryScreen.Bounds.Width - thisForm.Size.Width) / 2;
            thisForm.Location = new Point(center_width, center_height);
            browserPanel.Refresh();
            CheckAutoLogin checkAutoLogin = new CheckAutoLogin();
            // This auto-login check runs after the version label, spinner and 600x550 layout are
            // in place.
            checkAutoLogin.start();

        }

        /// <summary>
        /// type 1 shows error in a message box and closes once it is dismissed with OK; any other
        /// type closes immediately and ignores error.
        /// </summary>
        public static void DirectCloseForm(int type, string error)
        {
            if(type == 1)
            {
                //有错误 输出错误信息
                DialogResult dialogResult = MessageBox.Show(error, PublicData.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (dialogResult == DialogResult.OK)
                {
                    CloseLoginForm();
                }
            }
            else
            {
                CloseLoginForm();
            }
        }

        /// <summary>
        /// 关闭/隐藏 登陆界面
        /// </summary>
        public static void CloseLoginForm()
        {   
            // The page is blanked before both browsers are disposed. The form is then hidden,
            // closed and unhooked, and BoxForm.DirectCloseForm(0) runs last.
            xBrowser.Load("about:blank");
            xBrowser.Dispose();
            IBrowser.Dispose();
            thisForm.Hide();
            thisForm.Close();
            if (KeyPassHock.Enabled)
            {
                KeyPassHock.Enabled = false;
                KeyPassHock.GlobalKeyUp -= KeyPassHock_GlobalKeyUp;
            }                      
            thisForm.Deactivate -= thisForm_Deactivate;
            thisForm.SizeChanged -= thisForm_SizeChanged;            
            BoxForm.DirectCloseForm(0);                                  
        }

        private static void this_Closing(object sender, CancelEventArgs e)
        {
            
        }

        /// <summary>
        /// Unlike CloseLoginForm, this keeps both browsers undisposed and shows the box window
        /// before closing the login form.
        /// </summary>
        public static void OpenBox()
        {
            xBrowser.Load("about:blank");
            thisForm.Hide();
            if (KeyPassHock.Enabled)
            {
                KeyPassHock.Enabled = false;
                KeyPassHock.GlobalKeyUp -= KeyPassHock_GlobalKeyUp;
            }
            thisForm.Deactivate -= thisForm_Deactivate;
            thisForm.SizeChanged -= thisForm_SizeChanged;   
            BoxForm.ShowBox();
            thisForm.Close();
        }

        public static void AutoLoginComplete()
        {           
            // The cookie string saved by AutoLogin goes through the same skey/authcode test as
            // browser cookies. On failure, the user falls back to the normal web login page.
            if (LoginBrowser.LoginCookieCheck(AutoLogin.AutologinCookie))
            {
                OpenBox();
            }
            else
            {
                // Swap sequence shared with LoginDataCheckComplete: load the login URL, drop the
                // download bar, add xBrowser, and only then remove IBrowser, so the panel is never
                // left empty.
                xBrowser.Load(GetAppConfig.LoginURL);
                xBrowser.SuspendLayout();
                thisForm.Controls.Remove(progressBar);
                browserPanel.Controls.Add(xBrowser);
                xBrowser.ResumeLayout(false);
                xBrowser.Refresh();
                browserPanel.Controls.Remove(IBrowser);
            }
        }

        /// <summary>
        /// Runs on the UI thread, queued by LoginBrowser once its cookies pass LoginCookieCheck.
        /// </summary>
        public static void webloginComplet()
        {
            OpenBox();
        }

        public static void LoginDataCheckComplete()
        {  
            // Acts only when called from another thread; a call made on the form's own thread does
            // nothing at all.
            if(thisForm.InvokeRequired)
            {
                thisForm.BeginInvoke(new MethodInvoker(() =>
                {
                    if (CheckAutoLogin.isAutoLogin)
                    {
                       IBrowser.Url = new Uri(Path.Combine(PublicData.ResourcesPath, "html\\xlogin.html"));
                        AutoLogin regLogin = new AutoLogin();
                        regLogin.Tdstart();
                        // The wait for AutoLogin runs on a separate thread, so the UI thread is
                        // free while xlogin.html is shown.
                        Thread thread1 = new Thread(new ThreadStart(AutoLoginCheck));
                        thread1.Start();
                    }
                    else
                    {
                        xBrowser.Load(GetAppConfig.LoginURL);
                        xBrowser.SuspendLayout();
                        thisForm.Controls.Remove(progressBar);
                        browserPanel.Controls.Add(xBrowser);
                        xBrowser.ResumeLayout(false);
                        xBrowser.Refresh();
                        browserPanel.Controls.Remove(IBrowser);
                    }
                }));               
            }     
        }

        private static void AutoLoginCheck()
        {
            // Polls every millisecond until AutoLogin.isAutoSuccess reaches 1. There is no time
            // limit, so without that value the thread keeps polling.
            while(AutoLogin.isAutoSuccess < 1)
            {
                Thread.Sleep(1);
            }

            // This method always runs on its own thread, so InvokeRequired is true here and
            // AutoLoginComplete is queued onto the UI thread.
            if (thisForm.InvokeRequired)
            {
                thisForm.BeginInvoke(new MethodInvoker(() =>
                {
                    AutoLoginComplete();
                }));
            }
        }

        private void Heard_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A left press anywhere on the header starts a drag, except at points where
                // Hcont.GetImageRect returns 1.
                if (Hcont.GetImageRect(e.X, e.Y) != 1)
                {
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
                }             
            }
        }

        /// <summary>
        /// 重写窗口属性
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                if (!DesignMode)
                //没有设计模式，则开启最小化功能  
                {
                    // Skipped in the designer so the design surface keeps the base style.
                    cp.Style |= WS_MINIMIZEBOX;
                }
                return cp;
            }
        }

        //监听开启新的窗口
        protected override void WndProc(ref Message m)
        {
            // WM_MY_MSG is handled and then still passed to base.WndProc; messages 0x14 and 0x128
            // return early and never reach the base handler.
            if (m.Msg == WindowsApi.WM_MY_MSG) { ShowWindows(); }
            if (m.Msg == 0x14) { return; }
            if (m.Msg == 0x128) { return; }
            base.WndProc(ref m);
        }

        public static void UpdatePro(int totalDownloadedByte)
        {
            // Updates only when called from another thread. Invoke blocks the caller until the UI
            // thread has set the value, which must lie within the Maximum set by ProgsetMax.
            if (progressBar != null && progressBar.InvokeRequired)
            {
                progressBar.Invoke(new Action(() => { progressBar.Value = totalDownloadedByte; }));               
            }
        }

        public static void UpdateLabel(string value)
        {
            if (thisForm != null && thisForm.InvokeRequired)
            {
                // Shows download progress in the form's title text; like UpdatePro, it acts only
                // when called off the UI thread.
                thisForm.Invoke(new Action(() => { thisForm.Text = "Download :  " + value; }));               
            }
        }

        public static void ProgsetMax(int totalDownloadedByte)
        {          
            // Unlike UpdatePro, there is no null check, so progressBar must already exist; it is
            // created in the constructor.
            if (progressBar.InvokeRequired)
            {
                progressBar.Invoke(new Action(() => { progressBar.Maximum = totalDownloadedByte; }));               
            }
        }
        #endregion


        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this class, so normally only base.Dispose does work
            // here.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Starting size 421x186 with no border; AutoLoginStart and the login paths later enlarge
        /// it to 600x550.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // WinForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(421, 186);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Login";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Login";
            this.ResumeLayout(false);

        }



        private System.ComponentModel.IContainer components;

    }


    /// <summary>
    /// Builds the Chromium login control and watches its navigation, deciding from cookies when the
    /// web login has succeeded.
    /// </summary>
    class LoginBrowser
    {
        /// <summary>
        /// Static and overwritten by each GetBrowser call; every UI callback below is marshalled
        /// through it.
        /// </summary>
        private static Form RootForm;
        /// <summary>
        /// Set by a main-frame load error; it stops OnBrowserAddressChanged from checking cookies
        /// until the next FrameLoadEnd clears it.
        /// </summary>
        private bool loadError;
        /// <summary>
        /// Both are cleared at the start of each LoginCookieCheck and refilled by CookieToValue, so
        /// only the current cookie string counts.
        /// </summary>
        private static string skey = null;
        private static string authcode = null;

        private static long unixTimestamp = PublicData.GetCookieTime();
  

        public ChromiumWebBrowser GetBrowser(string Url, Form rootForm)
        {
            RootForm = rootForm;
            ChromiumWebBrowser browser = new ChromiumWebBrowser(Url)
            {
                Dock = System.Windows.Forms.DockStyle.Fill
            };
            // Every event handler below is attached to each browser this method creates.
            browser.LifeSpanHandler = new LoginLifespanHandler();
            browser.FrameLoadEnd += WebBrowserFrameLoadEnded;
            browser.AddressChanged += OnBrowserAddressChanged;
            browser.LoadError += Thisbrowser_LoadError;
            browser.FrameLoadStart += Thisbrowser_FrameLoadStart;
            browser.LoadingStateChanged += Thisbrowser_LoadingStateChanged;
            return browser;
        }

        private void Thisbrowser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
        }

        private void Thisbrowser_LoadError(object sender, LoadErrorEventArgs e)
        {
            // Only main-frame failures prompt the user; Aborted errors, which CEF reports when a
            // navigation is cancelled or replaced, are ignored.
            if(e.Frame.IsMain && e.ErrorCode != CefErrorCode.Aborted)
            {
                loadError = true;
              DialogResult dialogResult = MessageBox.Show("無法連接 : \n" + e.FailedUrl + " \n\n 是否重新加載頁面？", "ObraRo", MessageBoxButtons.YesNo , MessageBoxIcon.Question);
                if (dialogResult == DialogResult.Yes)
                {
                    ChromiumWebBrowser browser = (ChromiumWebBrowser)sender;
                    // "Yes" retries the configured login URL rather than the failed address.
                    browser.Load(GetAppConfig.LoginURL);                
                }
                else
                {
                    // Closing is queued through BeginInvoke only when the event arrives off the
                    // form's thread; on the form's own thread, "No" leaves the form open.
                    if (RootForm.InvokeRequired)
                    {
                        RootForm.BeginInvoke(new MethodInvoker(() =>
                        {
                            Login.CloseLoginForm();
                        }));
                    }
                }
            }
        }

        private void Thisbrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // The header spinner follows the browser's loading state: it is shown while loading
            // and hidden when done, both through BeginInvoke.
            if (!e.Browser.IsLoading)
            {
                if (RootForm.InvokeRequired)
                {
                    RootForm.BeginInvoke(new MethodInvoker(() =>
                    {
                       Login.showHeidLoadprogressBar(false);                       
                    }));
                }
                /* 加载已完成 */
            }
            else
            {
                /* 正在加载 */
                if (RootForm.InvokeRequired)
                {
                    RootForm.BeginInvoke(new MethodInvoker(() =>
                    {
                        Login.showHeidLoadprogressBar(true);
                    }));
                }
            }
        }

        private void OnBrowserAddressChanged(object sender, AddressChangedEventArgs e)
        {         
            if (!loadError)
            {                
                var loginBrowser = (CefSharp.WinForms.ChromiumWebBrowser)sender;
                // An accepted address clears isLoadPellarelDomain and enlarges a narrow form. Any
                // other address sets the flag, which makes the header's mouse-up close the form.
                if (PublicData.GetPellarelDomain(e.Address))
                {
                    PublicData.isLoadPellarelDomain = false;
                    if (RootForm.InvokeRequired)
                    {
                        RootForm.BeginInvoke(new MethodInvoker(() =>
                        {
                            Size tSize = Login.thisForm.Size;
                            // Only grows the form. On a 1920x1080 screen, 1280x720 is placed at
                            // ((1920-1280)/2, (1080-720)/2) = (320, 180).
                            if (tSize.Width < 1280)
                            {
                                Login.thisForm.Size = new Size(1280, 720);
                                int center_height;
                                int center_width;
                                center_height = (Screen.PrimaryScreen.Bounds.Height - Login.thisForm.Size.Height) / 2;
                                center_width = (Screen.PrimaryScreen.Bounds.Width - Login.thisForm.Size.Width) / 2;
                                Login.thisForm.Location = new Point(center_width, center_height);
                            }
                            
                        }));
                    }
                }
                else
                {
                    PublicData.isLoadPellarelDomain = true;
                }  

                // Cookies are rechecked after each address change, so a login that finishes with a
                // redirect is caught even before the page loads.
                CefShareCookie.ViewAllCookies();
                if (LoginCookieCheck(CefShareCookie.cookieString)) {
                    if (RootForm.InvokeRequired)
                    {
                        RootForm.BeginInvoke(new MethodInvoker(() =>
                        {
                            Login.webloginComplet();
                        }));
                    }
                }              
            }
        }

        private void WebBrowserFrameLoadEnded(object sender, FrameLoadEndEventArgs e)
        {
            
            // The check runs again on each frame load, so login cookies set only by the finished
            // page are also picked up.
            CefShareCookie.ViewAllCookies();//  httponly 取得
            if (LoginCookieCheck(CefShareCookie.cookieString))
            {
                if (RootForm.InvokeRequired)
                {
                    RootForm.BeginInvoke(new MethodInvoker(() =>
                    {
                        Login.webloginComplet();
                    }));
                }
            }
            // Reset last, so the next address change checks cookies again after a failed load.
            loadError = false;
        }


        //解析cookie判断登陆与否
        public static bool LoginCookieCheck(string cookieString)
        {
            // A null string returns false and changes nothing. Otherwise, the whole string is
            // stored in BoxForm.cookieString even when the check then fails.
            if (cookieString != null)
            {               
                BoxForm.cookieString = cookieString;
                
                string[] cookies = cookieString.Split(';'); //分割
                string value = null;
                skey = null;
                authcode = null;
                // Example: "skey=abc; authcode=x=y; pellarel_uid=42" splits on ';', and all spaces
                // are removed. This sets skey "abc", authcode "x=y" and UserId "42", and copies
                // each pair into the cookie stores.
                foreach (string cookie in cookies)
                {
                    value = cookie.Replace(" ", "");
                    value = value.Replace("\r\n", "");
                    CookieToValue(value);
                    SetbrowserCookie(value);
                }
                if(AppControls.UserType == null)
                {
                    // Falls back to CheckAutoLogin.userType when no pellarel_login_type cookie has
                    // set a user type.
                    AppControls.UserType = CheckAutoLogin.userType;
                }
                // Login counts as done only when both skey and authcode were found in this string.
                if (skey != null && authcode != null)
                {                 
                    SetHttpCookie.LoginSkey = skey;
                    SetHttpCookie.LoginAuthCode = authcode;
                    SaveUserData();
                    return true;
                }
            }
            return false;
        }

        private static void CookieToValue(string value)
        {
            // Matches names at the start of the value only, and splits on the first '=' alone, so
            // values keep any '=' they contain. If a name repeats, the last cookie wins.
            if (value.Trim().IndexOf("skey=") == 0)
            {
                string[] pair = value.Trim().Split(new[] { '=' }, 2);
                // skey and authcode are kept as sent; the other fields below are URL-decoded.
                skey = pair[1].Trim();
            }
            if (value.Trim().IndexOf("authcode=") == 0)
            {
                string[] pair = value.Trim().Split(new[] { '=' }, 2);
                authcode = pair[1].Trim();
            }
            if (value.Trim().IndexOf("pellarel_username=") == 0)
            {
                string[] pair = value.Trim().Split(new[] { '=' }, 2);
                AppControls.UserName = URLDecode(pair[1].Trim());
            }
            if (value.Trim().IndexOf("pellarel_icon=") == 0)
            {
                string[] pair = value.Trim().Split(new[] { '=' }, 2);
                AppControls.iCon = URLDecode(pair[1].Trim());
            }
            if (value.Trim().IndexOf("pellarel_uid=") == 0)
            {
                string[] pair = value.Trim().Split(new[] { '=' }, 2);
                AppControls.UserId = URLDecode(pair[1].Trim());
            }
            if (value.Trim().IndexOf("pellarel_login_type=") == 0)
            {
                string[] pair = value.Trim().Split(new[] { '=' }, 2);
                AppControls.UserType = URLDecode(pair[1].Trim());
            }
            if (value.Trim().IndexOf("pellarel_nickname=") == 0)
            {
                string[] pair = value.Trim().Split(new[] { '=' }, 2);
                AppControls.NiceName = URLDecode(pair[1].Trim());
            }
            if (value.Trim().IndexOf("obraro_save_username=") == 0)
            {
                string[] pair = value.Trim().Split(new[] { '=' }, 2);
                AppControls.Login_Username = URLDecode(pair[1].Trim());
            }
            if (value.Trim().IndexOf("obraro_save_password=") == 0)
            {
                string[] pair = value.Trim().Split(new[] { '=' }, 2);
                AppControls.Login_Password = URLDecode(pair[1].Trim());
            }
            if (value.Trim().IndexOf("obraro_autologin=") == 0)
            {
                string[] pair = value.Trim().Split(new[] { '=' }, 2);
                AppControls.Auto_Login = URLDecode(pair[1].Trim());
            }
        }

        public static void SetbrowserCookie(string value)
        {
            // obraro_save_username and obraro_save_password hold the remembered account, which
            // SaveUserData keeps in user.ini; they are not copied into the browsers' cookies.
            if (value.Trim().IndexOf("=") > 0 && value.Trim().IndexOf("obraro_save_") != 0)
            {
                string[] pair = value.Trim().Split(new[] { '=' }, 2);
                SetCookie(pair[0], pair[1]);
            }
        }

       

        public static void SetCookie(string name,string value)
        {                                       
            // During auto login, each cookie is also written, URL-decoded, into Chromium's global
            // cookie manager. task.Wait blocks the calling thread until that write ends, and
            // failures are logged only in debug mode.
            if(CheckAutoLogin.isAutoLogin)
            {
                    try
                    {
                        var task = CefSharp.Cef.GetGlobalCookieManager().SetCookieAsync("http://.pellarel.example", new CefSharp.Cookie
                        {
                            Creation = DateTime.Now,
                            Domain = ".pellarel.example",
                            Name = name.Trim(),
                            Value = URLDecode(value.Trim()),
                            HttpOnly = false,
                            Path = "/",                          
                            Expires = new DateTime(2100, 01, 01) });
                        task.Wait();
                    }
                    catch (Exception e)
                    {
                        if(BoxForm.isDebug) { PublicData.LogString("google cookie  : " + name + " " + e.ToString()); }
                    }                
            }

            // The WinINet copy gets the raw value and is skipped for values of one character or
            // fewer, for example "0" or "1".
            if (value.Length > 1)
            {
                try
                {
                    WindowsApi.InternetSetCookie("http://pellarel.example", name.Trim() , value.Trim() + ";path=/;expries=Thu,01-Jan-2020 00:00:01 GMT");
                }
                catch
                {
                    PublicData.LogString("SetCookie : " + name.Trim());
                }
            }
        }





        public static string URLDecode(string value)
        {
            // Delegates to PublicData.URLDecode; CookieToValue and SetCookie call this wrapper.
            return PublicData.URLDecode(value);
        }

       

        public static void SaveUserData()
        {
            // Auto login forces Auto_Login to "1". Otherwise, a value already read from cookies is
            // kept, and "0" is set only when there is none.
            if(CheckAutoLogin.isAutoLogin)
            {
                AppControls.Auto_Login = "1";
            }else 
            {
                if(AppControls.Auto_Login == null && !"1".Equals(AppControls.Auto_Login)) { AppControls.Auto_Login = "0"; }
            }
            //保存用户密码
            if(AppControls.Login_Username != null && AppControls.Login_Username.Length > 5
                && AppControls.Login_Password != null && AppControls.Login_Password.Length > 5)
            {
                // A missing user type is saved as "no", so GetSaveData always receives a value for
                // it.
                if(AppControls.UserType == null) { AppControls.UserType = "no"; }
                CheckAutoLogin.GetSaveData(AppControls.Login_Username, AppControls.Login_Password, AppControls.UserType, AppControls.Auto_Login);
                
            }
        }

    }
}
