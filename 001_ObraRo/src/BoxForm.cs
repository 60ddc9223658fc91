using FunClass;
using System.Web;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ObraRo.Class.UserControlPackage.SetControls;

namespace ObraRo
{
    public class BoxForm : Form
    {
        /// <summary>
        /// Set by ShowBox once the interface is built. While it is false, DirectCloseForm takes its
        /// immediate exit path; once it is true, ShowBox does nothing.
        /// </summary>
        public static bool isRuning = false;
        /// <summary>
        /// Set in the constructor, then replaced by the forms returned from rootClass.FormSetting
        /// and SettingShowBox. The static helpers here reach the window only through this field.
        /// </summary>
        public static Form MainForm;
        public static bool isMulti = false;
        public static Panel FPanel;
        public static ChromiumWebBrowser xBrowser;
        public static Panel AppWebPanel;
        public static Panel webPanel;
        public static Label TipLabel;

        public static FunClass.xPanel PagePanel;
        /// <summary>
        /// Reading Handle in the constructor creates the native window, so it exists before startup
        /// runs.
        /// </summary>
        public static IntPtr ThisHwnd;
        public static string cookieString;
        public static bool isDebug;

        /// <summary>
        /// 用于改变窗口大小
        /// </summary>
        private ReSize resize = new ReSize();
        public static string thisIp;
        /// <summary>
        /// Created in startup. DirectCloseForm, ShowTip, HideTip and the WParam 3 copy-data branch
        /// use it, so startup has to run before them; only the copy-data branch checks it for null.
        /// </summary>
        static RootFormTools rootClass;

        public static FunctionAchieve FAchieve;

        public static FunClass.FormHandleDoIt xformHandle;
        public static FunClass.ProcessHeard procHeard;

        public BoxForm(string[] httpdata)
        {
            InitializeComponent();
            //解决闪烁问题
            this.DoubleBuffered = true; //设置本窗体
            ThisHwnd = this.Handle;
            isDebug = true;
            MainForm = this;
            FAchieve = new FunctionAchieve();
            xformHandle = new FormHandleDoIt();
            procHeard = new ProcessHeard();
            procHeard.CreateProcessIdFile();

            // Cleared first so that a value from an earlier run does not remain when no argument
            // is passed.
            StartPage.RunIndex = null;
            if (httpdata != null && httpdata.Length > 0)
            {
                StartPage.RunIndex = httpdata[0];
                StartPage.RunIndex = StartPage.RunIndex.Replace("funbox://", "");
            }
            startup();
        }

        /// <summary>
        /// Applies the window settings, adds the tip label, changes the user agent and tries to
        /// create a shortcut. It then either closes the program when no connection is found, or
        /// counts a download and shows the login form.
        /// </summary>
        public void startup(){
            rootClass = new RootFormTools();
            MainForm = rootClass.FormSetting(MainForm);
            rootClass.FollowVolume();
            TipLabel = rootClass.GetTipLabel(TipLabel);
            this.Controls.Add(TipLabel);
            WindowsApi.ChangeUserAgent();
            // Any failure while creating the shortcut is swallowed, so startup always goes on to
            // the network check.
            try
            {
                string exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                FunClass.CreateShortcut shortcut = new FunClass.CreateShortcut();
                shortcut.CreateShortcutDoIt(FunClass.PublicData.shortcutname, AppDomain.CurrentDomain.BaseDirectory + "\\app.ico", AppDomain.CurrentDomain.BaseDirectory, exePath);
            }
            catch { }

            // With no connection the dialog offers only OK. DirectCloseForm(0) then runs while
            // isRuning is still false, so it takes the exit path that ends the process.
            if (!WindowsApi.IsConnectInternet())//網絡連接不上時
            {
                DialogResult result = MessageBox.Show("網絡連接不可用！", " ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (result == DialogResult.OK)
                {
                    BoxForm.DirectCloseForm(0);
                }
                return;
            }
            else
            {
                FunClass.PublicData.DownloadCount();
                Login login = new Login();
                login.Show();
            }         
        }

        /// <summary>
        /// 打开浏览异常
        /// </summary>
        /// <param name="Message"></param>
        public static void NavigateError(string Message)
        {
            string pro = Message + " 請檢查網絡連線！ ";
            MessageBox.Show(pro, "", MessageBoxButtons.OK, MessageBoxIcon.Question);
        }

        /// <summary>
        /// 关闭消息
        /// </summary>
        /// <returns></returns>
        public static void CloseFormMessage()
        {
            // The stronger warning is shown when GET_SUBPROGRESS holds any entry. On Yes, all sub
            // forms are closed before the main window.
            string pro = "是 否 確 定 關 閉 程 序？";
            if (OBJDictionary.GET_SUBPROGRESS.Count > 0)
            {
                pro = "如果關閉主程序，其他分身視窗將同步關閉，確定關閉嗎？";
            }
            DialogResult result = MessageBox.Show(pro, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                OBJDictionary.CloseAllSubForm();
                DirectCloseForm(0);
            }
        }

        /// <summary>
        /// An isrestart of 1 saves a restart marker and restarts; any other value just closes and
        /// exits. Before ShowBox has run, it closes the form, ends the message loop and kills the
        /// current process, so the code below it runs only after the interface has been built.
        /// </summary>
        public static void DirectCloseForm(int isrestart)
        {
            if (!BoxForm.isRuning)
            {
                BoxForm.MainForm.Close();
                System.Windows.Forms.Application.ExitThread();
                System.Windows.Forms.Application.Exit();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }

            // Order of cleanup: the hosted browsers first, then the global key hook, then the
            // window is hidden before Restart or Close run.
            AppControls.CloseAllWebBrowser();
            FunBrowserHost.CloseAllFunBrowser();

            KeyPassHock.Enabled = false;
            // Removal matches by target and method, so it detaches only a
            // rootClass.KeyPassHock_GlobalKeyUp handler that was added to GlobalKeyDown on this
            // same rootClass.
            KeyPassHock.GlobalKeyDown -= new EventHandler<KeyPassHock.KeyEventArgs>(rootClass.KeyPassHock_GlobalKeyUp);

            MainForm.Hide();
            if (isrestart == 1)
            {
                PublicData.SaveReStart();
                // After Restart the method still goes on to Close and Exit.
                Application.Restart();
            }
            MainForm.Close();
            Application.Exit();
        }

        /// <summary>
        /// 初始化最小化
        /// </summary>
        /// 
        static bool setMuteBefore = false;

        /// <summary>
        /// Sends the window to the tray. It records the mute state, mutes, shows a new tray icon,
        /// then minimizes and hides the main form. A click on the icon restores the mute state and
        /// shows the window maximized.
        /// </summary>
        public static void InitNotify()
        {
            FunctionAchieve BoxFunction = new FunctionAchieve();

            // A null result counts as not muted, since only true sets setMuteBefore.
            bool? ischeck = procHeard.StartCheck();
            if (ischeck == true)
            {
                setMuteBefore = true;
            }
            else
            {
                setMuteBefore = false;
            }
            procHeard.AsetRootisMute(true);
            NotifyIcon notifyIcon = new NotifyIcon();
            notifyIcon.BalloonTipText = "點擊恢復";
            notifyIcon.Text = "Box";
            notifyIcon.Icon = PublicData.IconImage;
            // A new NotifyIcon is made on every call; a click hides and releases it.
            notifyIcon.Click += (sender, e) =>
            {
                procHeard.AsetRootisMute(setMuteBefore);
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
                MainForm.Show();
                MainForm.WindowState = FormWindowState.Maximized;
                MainForm.BringToFront();
            };
            MainForm.WindowState = FormWindowState.Minimized;
            notifyIcon.Visible = true;
            MainForm.Hide();
        }

        /// <summary>
        /// 进入首页
        /// </summary>
        public static void LoadIndex()
        {
            // Queues the load of GetAppConfig.Index into xBrowser on the UI thread when the caller
            // is on another thread.
            if (MainForm.InvokeRequired)
            {
                MainForm.BeginInvoke((MethodInvoker)delegate
                {
                    xBrowser.Load(GetAppConfig.Index);
                });
            }
        }

        /// <summary>
        /// 显示盒子
        /// </summary>
        public static void ShowBox()
        {
            // The isRuning guard means the cookie setup, panels, browser and the Deactivate and
            // SizeChanged subscriptions are created on the first call only.
            if (!BoxForm.isRuning)
            {
                SetHttpCookie.Start();
                BoxForm.isRuning = true;

                FPanel = new FunctionPanel();
                PagePanel = FunPanelControls.AddRootPanel();
                AppWebPanel = AppControls.AddWebPanel();

                MainForm.Deactivate += new EventHandler(rootClass.BoxFormDeactivate);
                MainForm.SizeChanged += new EventHandler(rootClass.BoxFormSizeChanged);

                BoxBrowser BBrowser = new BoxBrowser();
                // The browser starts on GetAppConfig.Index. It is then handed, with the panels, to
                // SettingShowBox, whose returned form becomes MainForm.
                xBrowser = BBrowser.GetBrowser(GetAppConfig.Index, BoxForm.MainForm);

                MainForm = rootClass.SettingShowBox(xBrowser, PagePanel, AppWebPanel, FPanel, MainForm);
                MainForm.Text = PublicData.AppName;

                StartPage.isOpenNewTab();
            }
        }

        /// <summary>
        /// 功能面板功能
        /// </summary>
        public static void FunctionPanel2onCallBack(object sender, FunctionPanelEvent e)
        {
            // NumRings picks the action: 1 reloads, 2 runs ShotOver.ShotOverDoIt, 3 deletes the
            // cache, 5 passes e.titel, e.XRings and e.HRings to ShowTip, and 6 hides the tip. 4
            // and any other value do nothing.
            switch (e.NumRings)
            {
                case 1://刷新
                    BoxForm.FAchieve.Reload();
                    break;
                case 2:
                    ShotOver shot = new ShotOver();
                    shot.ShotOverDoIt();
                    break;
                case 3:
                    BoxForm.FAchieve.DeleteCache();
                    break;
                case 4:
                    break;
                case 5:
                    ShowTip(e.titel, e.XRings, e.HRings);
                    break;
                case 6:
                    HideTip();
                    break;
            }
        }

        /// <summary>
        /// 控制面板事件
        /// </summary>
        public static void ControlsPanelonCallBack(object sender, ControlsPanelEvent e)
        {
            // 1 toggles between maximized and normal, 2 minimizes, 3 asks before closing, and 4
            // calls FullWebBrowser on a new FunctionAchieve. Other values are ignored.
            switch (e.NumRings)
            {
                case 1://最大化或還原
                    if (BoxForm.MainForm.WindowState == FormWindowState.Maximized)
                    {
                        BoxForm.MainForm.WindowState = FormWindowState.Normal;
                    }
                    else
                    {
                        BoxForm.MainForm.WindowState = FormWindowState.Maximized;
                    }
                    break;
                case 2://最小化
                    BoxForm.MainForm.WindowState = FormWindowState.Minimized;
                    break;
                case 3://關閉
                    CloseFormMessage();
                    break;
                case 4://全屏
                    FunctionAchieve FunAchieve = new FunctionAchieve();
                    FunAchieve.FullWebBrowser();
                    break;
            }
        }

        /// <summary>
        /// Adds WS_MINIMIZEBOX to the style even though FormBorderStyle is None, so the borderless
        /// window can still be minimized from the taskbar.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var result = base.CreateParams;
                result.Style |= WS_MINIMIZEBOX;
                return result;
            }
        }
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_SYSMENU = 0x80000;
        private const int WM_COPYDATA = 0x4A; //2014.11.14加入
        static IntPtr RootClient = IntPtr.Zero;
        static IntPtr MultiUserMenu = IntPtr.Zero;

        /// <summary>
        /// For WM_NCHITTEST on a window that is not maximized, the custom hit test answers and
        /// returns at once. Other messages pass through the WM_COPYDATA checks, and the
        /// erase-background and init-menu messages stop before base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Splits LParam into signed 16-bit screen X and Y. For example 0x00C80064 gives X=100,
            // Y=200; a monitor to the left of or above the primary one gives negative values.
            int x = (short)(m.LParam.ToInt64() & 0xffff);
            int y = (short)((m.LParam.ToInt64() & 0xffff0000) >> 16);
            Point xPoint = this.PointToClient(new Point(x, y));
            // A maximized window reports no resize edges, so WM_NCHITTEST falls through to the
            // default handling.
            if (this.WindowState != FormWindowState.Maximized)
            {
                // 0x0084 is WM_NCHITTEST. getMousePosition names the edge under the cursor: l, r,
                // a for top, u for bottom, and their corner combinations. An empty name means the
                // interior.
                if (m.Msg == 0x0084)
                {
                    string name = resize.getMousePosition(xPoint, this);
                    switch (name)
                    {
                        case "l":
                            m.Result = (IntPtr)HitTest.HTLEFT;
                            return;
                        case "r":
                            m.Result = (IntPtr)HitTest.HTRIGHT;
                            return;
                        case "a":
                            m.Result = (IntPtr)HitTest.HTTOP;
                            return;
                        case "la":
                            m.Result = (IntPtr)HitTest.HTTOPLEFT;
                            return;
                        case "ra":
                            m.Result = (IntPtr)HitTest.HTTOPRIGHT;
                            return;
                        case "u":
                            m.Result = (IntPtr)HitTest.HTBOTTOM;
                            return;
                        case "lu":
                            m.Result = (IntPtr)HitTest.HTBOTTOMLEFT;
                            return;
                        case "ru":
                            m.Result = (IntPtr)HitTest.HTBOTTOMRIGHT;
                            return;
                        case "":
                            // Inside the frame, the top 32 pixels act as the caption, so the
                            // window can be dragged there. For example, Y=10 gives HTCAPTION and
                            // Y=40 gives HTCLIENT. A name not listed here falls through to the
                            // rest of WndProc.
                            m.Result = xPoint.Y < 32 ? (IntPtr)HitTest.HTCAPTION : (IntPtr)HitTest.HTCLIENT;
                            return;
                    }
                }
            }


            // 自定义消息，响应消息发送新Tab
            if (m.Msg == FunClass.WindowsApi.WM_MY_MSG)
            {
                StartPage.MessageToCreateNewTab();
            }


            // WParam tells what the sender's text is for: 9 stores a panel's links, 3 goes to
            // rootClass.KeyFollow, 127 to UpdateUser, 2 to UpdateMutil, 33 to isFunBrowserOpen,
            // and 65 and 81 update a hosted app's title and icon. The text is read as ANSI,
            // exactly cbData characters long.
            if (m.Msg == WM_COPYDATA && m.WParam == (IntPtr)9)
            {
                FunClass.CopyDataStruct cdata = (FunClass.CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(FunClass.CopyDataStruct));
                try
                {
                    // dwData is the key of the hosted application in FunBrowserHost.AppHost. A
                    // missing key, or a parent that is not a GeckoPanel, throws, and the empty
                    // catch drops the message.
                    ApplicationHost xApp = (FunBrowserHost.AppHost[cdata.dwData]);
                    GeckoPanel GPanel = ((GeckoPanel)(((Control)(xApp)).Parent));

                    string lpData = Marshal.PtrToStringAnsi(cdata.lpData, cdata.cbData);

                    // Remove then Add replaces any earlier links for the panel. The BrowserHtml
                    // getters split this text on spaces as gift, pay and service URLs.
                    BrowserHtml.GetURL.Remove(GPanel);
                    BrowserHtml.GetURL.Add(GPanel, lpData);
                }
                catch
                {
                }
            }

            if (m.Msg == WM_COPYDATA && m.WParam == (IntPtr)3)
            {
                FunClass.CopyDataStruct cdata = (FunClass.CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(FunClass.CopyDataStruct));

                string lpData = Marshal.PtrToStringAnsi(cdata.lpData, cdata.cbData);
                if (rootClass != null)
                {
                    rootClass.KeyFollow(lpData);
                }
            }
            if (m.Msg == WM_COPYDATA && m.WParam == (IntPtr)127)
            {
                FunClass.CopyDataStruct cdata = (FunClass.CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(FunClass.CopyDataStruct));

                string lpData = Marshal.PtrToStringAnsi(cdata.lpData, cdata.cbData);
                UpdateUser(lpData);
            }

            if (m.Msg == WM_COPYDATA && m.WParam == (IntPtr)2)
            {
                CopyDataStruct cdata = (CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(CopyDataStruct));

                string lpData = Marshal.PtrToStringAnsi(cdata.lpData, cdata.cbData);
                UpdateMutil(lpData);

            }
            if (m.Msg == WM_COPYDATA && m.WParam == (IntPtr)33)
            {
                FunClass.CopyDataStruct cdata = (FunClass.CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(FunClass.CopyDataStruct));

                string lpData = Marshal.PtrToStringAnsi(cdata.lpData, cdata.cbData);
                FunBrowserHost.isFunBrowserOpen(lpData);
            }
            if (m.Msg == WM_COPYDATA && m.WParam == (IntPtr)65)
            {
                CopyDataStruct cdata = (CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(CopyDataStruct));

                try
                {
                    ApplicationHost xApp = (FunBrowserHost.AppHost[cdata.dwData]);
                    string UrlCommand = Marshal.PtrToStringAnsi(cdata.lpData, cdata.cbData);
                    AppControls.UpdateTitel(xApp, null, UrlCommand);
                }
                catch
                {
                }
            }
            if (m.Msg == WM_COPYDATA && m.WParam == (IntPtr)81)
            {
                CopyDataStruct cdata = (CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(CopyDataStruct));

                try
                {
                    ApplicationHost xApp = (FunBrowserHost.AppHost[cdata.dwData]);
                    string UrlCommand = Marshal.PtrToStringAnsi(cdata.lpData, cdata.cbData);
                    AppControls.UpdateIcon(xApp, null, UrlCommand);
                }
                catch
                {
                }
            }
            // 0x0014 is WM_ERASEBKGND. Swallowing it stops the background from being cleared
            // before each paint, which together with DoubleBuffered reduces flicker. WM_INITMENU
            // is swallowed the same way.
            if (m.Msg == 0x0014) // 禁掉清除背景消息
                return;
            if (m.Msg == 0x0116) // WM_INITMENU
            {
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// 客戶端關閉時更新為可用
        /// </summary>
        /// <param name="username"></param>
        public static void UpdateUser(string username)
        {
          // Marks the account as available in the SQLite multiUser table, drops its sub-process
          // entry and refreshes the MultiUser list. A null name is treated as empty. Single quotes
          // are doubled to stay inside the SQL literal, so a'b becomes a''b.
          BSQLHandle sql = new BSQLHandle();
          string TypeSelectQuery = "UPDATE multiUser SET isauto =0 ,  ps =\"可用\" WHERE username= '" + (username ?? string.Empty).Replace("'", "''") + "'";
          sql.SQLiteInsertUpdateDelete(TypeSelectQuery);
          sql = null;
          OBJDictionary.GET_SUBPROGRESS.Remove(username);
          IntPtr Handle = MultiUser.thisForm.Handle;
          MultiUser.UpdateData();
        }
        /// <summary>
        /// 多開帳號更新主要資訊
        /// </summary>
        /// <param name="data"></param>
        public static void UpdateMutil(string data)
        {
            // data is "name handle" split on single spaces, so "acc1 1234" records acc1 with
            // handle 1234. An unparsable handle gives IntPtr.Zero. Text without a space throws
            // IndexOutOfRangeException, and Add throws if the name is already recorded.
            if (data == null)
                return;
            string[] datas = data.Split(' ');
            int handle = 0;
            int.TryParse(datas[1].Trim(), out handle);
            IntPtr Handle = new IntPtr(handle);
            OBJDictionary.GET_SUBPROGRESS.Add(datas[0], Handle);
        }
        private void BoxForm_Load(object sender, EventArgs e)
        {

        }

        public static void ShowTip(string value, int w, int h)
        {
            // rootClass returns the label to keep, and that label replaces TipLabel.
            TipLabel = rootClass.ShowTip(value, w, h, TipLabel, MainForm);
        }

        public static void HideTip()
        {
            TipLabel = rootClass.HideTip(TipLabel);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// FormBorderStyle None removes the system frame, which is why WndProc supplies its own
        /// resize and caption hit tests.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BoxForm));
            this.SuspendLayout();
            // 
            // BoxForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(752, 435);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "BoxForm";
            this.Text = "ObraRo";
            this.Load += new System.EventHandler(this.BoxForm_Load);
            this.ResumeLayout(false);

        }

        private IContainer components;
    }
}
