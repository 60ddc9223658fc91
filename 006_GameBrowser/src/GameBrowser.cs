using CefSharp.WinForms;
using FunClass;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace GameBrowser
{
    /// <summary>
    /// Main window of one extra account, adapted from 001's BoxForm: the header, the function
    /// strip with the avatar, and MainWebPanel holding the browser. Its state is static so that
    /// the browser handlers reach it through MainForm.
    /// </summary>
    public class GameBrowser : Form
    {
        public static Form MainForm;
        public static Panel MainWebPanel;
        public static Panel HeardPanel;
        public static Panel FPanel;
        public static ChromiumWebBrowser xbrowser;
        public static PictureBox logoBox;
        public static ProcessHeard procHeard;
        public static bool isBrowserType;
        public static string MainProcessId;
        public static string Skeyname;
        public static string AuthCodename;

        private const int WM_COPYDATA = 0x4A;

        public GameBrowser()
        {
            DoubleBuffered = true;
            MainForm = this;
            procHeard = new ProcessHeard();
            FormBorderStyle = FormBorderStyle.None;
            BackColor = PublicData.HexColor("#3e77e0");
            Padding = new Padding(1);
            Icon = PublicData.IconImage;
            Text = BCefSetting.username;
            MaximumSize = Screen.PrimaryScreen.WorkingArea.Size;
            Size = new Size(1280, 720);
            WindowState = FormWindowState.Maximized;

            MainWebPanel = new Panel { Dock = DockStyle.Fill };
            FPanel = new FunctionPanel();
            logoBox = new PictureBox { Image = Image.FromFile(PublicData.ResourcesPath + "m.png"), SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(45, FPanel.Height) };
            FPanel.Controls.Add(logoBox);
            HeardPanel = new HeardPanel(this);
            WindwsMove move = new WindwsMove(new Point(0, 0));
            HeardPanel.MouseDown += move.Panel_MouseDown;
            HeardPanel.MouseMove += move.Panel_MouseMove;
            HeardPanel.MouseUp += move.Panel_MouseUp;
            HeardPanel.MouseDoubleClick += move.Panel_DoubleClick;
            Controls.Add(MainWebPanel);
            Controls.Add(FPanel);
            Controls.Add(HeardPanel);

            FunctionPanel.FunAchieve.FollowVolume();
            KeyPassHock.GlobalKeyDown += FunctionPanel.FunAchieve.KeyPassHock_GlobalKeyUp;
            KeyPassHock.Enabled = true;
            FormClosed += (sender, e) => CloseToLauncher();

            // Tells the launcher this account's window is open (001 BoxForm.UpdateMutil).
            new xSendMessage().send(LauncherHandle, BCefSetting.username + " " + Handle, 2, Handle);

            GetConfig.Start();
            mLogin.userName = BCefSetting.username;
            mLogin.passWord = BCefSetting.password;
            mLogin.userType = BCefSetting.userType;
            new mLogin().Tdstart();
            new Thread(LoginCheck).Start();
        }

        private static IntPtr LauncherHandle => new IntPtr(long.Parse(BCefSetting.RootParenthWnd));

        /// <summary>
        /// Waits off the UI thread for the log-in, then finishes on the UI thread.
        /// </summary>
        private void LoginCheck()
        {
            while (mLogin.isAutoSuccess < 1)
            {
                Thread.Sleep(10);
            }
            BeginInvoke(new MethodInvoker(LoginComplete));
        }

        /// <summary>
        /// A failed log-in shows the sign-in service's message and closes; a good one fills the
        /// function strip and the avatar and opens the portal home (index= of ObraRo's config).
        /// </summary>
        private void LoginComplete()
        {
            if (mLogin.isAutoSuccess != 1)
            {
                MessageBox.Show(mLogin.ErrorMess, "Pellarel Box", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }
            FunctionPanel.UserId = LoginSetting.UserId;
            FunctionPanel.UserName = LoginSetting.Uaername;
            FPanel.Refresh();
            LoginSetting.GetUserIcon(LoginSetting.iCon);

            string index = GetConfig._Config.Find(item => item.StartsWith("index="));
            xbrowser = new BoxBrowser().GetBrowser(index.Substring("index=".Length), MainForm);
            MainWebPanel.Controls.Add(xbrowser);
        }

        /// <summary>
        /// Log-out (the member menu asks first): closes this window.
        /// </summary>
        public static void StaticCloseFormMessage()
        {
            MainForm.Close();
        }

        /// <summary>
        /// Closes the FunBrowser children and tells the launcher the account is free again (001
        /// BoxForm.UpdateUser).
        /// </summary>
        private void CloseToLauncher()
        {
            KeyPassHock.Enabled = false;
            BrowserHost.CloseAllFunBrowser();
            new xSendMessage().send(LauncherHandle, BCefSetting.username, 127, Handle);
        }

        /// <summary>
        /// WM_COPYDATA by WParam: 8 the launcher closes this window; from FunBrowser children 3
        /// key follow, 9 gift/pay/service links, 33 open a URL, 65 title, 81 icon.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_COPYDATA)
            {
                CopyDataStruct cdata = (CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(CopyDataStruct));
                string lpData = Marshal.PtrToStringAnsi(cdata.lpData, cdata.cbData);
                try
                {
                    switch ((int)m.WParam)
                    {
                        case 8:
                            Close();
                            break;
                        case 3:
                            FunctionPanel.FunAchieve.KeyFollow(lpData);
                            break;
                        case 9:
                            Panel panel = (Panel)BrowserHost.AppHost[cdata.dwData].Parent;
                            BrowserHtml.GetURL.Remove(panel);
                            BrowserHtml.GetURL.Add(panel, lpData);
                            break;
                        case 33:
                            BrowserHost.isFunBrowserOpen(lpData);
                            break;
                        case 65:
                            Text = PublicData.TitelStringSet(lpData);
                            break;
                        case 81:
                            Icon = new Icon(lpData);
                            break;
                    }
                }
                catch
                {
                }
            }
            base.WndProc(ref m);
        }
    }
}
