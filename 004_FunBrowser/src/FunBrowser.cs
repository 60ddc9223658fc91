/*
 * Hosts a borderless window that shows one web page for a host process and talks to that host
 * through window messages. The constructor reads six command-line arguments, stores the host
 * handle, this form's handle and the login values in static fields, and writes the portal cookies.
 * On Load the embedded browser is built, added and sent to the start URL. Keystrokes are forwarded
 * to the host, and commands from the host arrive in WndProc; other classes read the static handles
 * to address their own messages to the host.
 */
namespace FunBrowser
{
	using FunClass;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class FunBrowser : Form
    {
        /// <summary>
        /// Windows message number of WM_COPYDATA; REFRESH_MESSAGE, 4 and 5 are compared with its
        /// WParam, not with the message number.
        /// </summary>
        private const int WM_COPYDATA = 0x4a;
        private const int REFRESH_MESSAGE = 0x21;
        private const int MUTE_MESSAGE = 0x54;
        /// <summary>
        /// Created and assigned in FunBrowser_Load, so it stays null from construction until the
        /// form loads.
        /// </summary>
        private FunWebBrowser wb;
        private IContainer components;
        /// <summary>
        /// Toggles between 1 and 2 in wb_PreviewKeyDown, so key events are acted on alternately.
        /// </summary>
        private int keycount = 1;
        private string RootUrl;
        /// <summary>
        /// Host window that receives every message this process sends; parsed from args[0].
        /// </summary>
        public static IntPtr RootParenthWnd;
        /// <summary>
        /// This form's handle, passed with each message as the sender.
        /// </summary>
        public static IntPtr ThisParenthWnd;
        public static string LoginSkey;
        public static string LoginAuthCode;
        public static Form thisForm;
        public static int mute;

        public FunBrowser(string[] args)
        {
            this.InitializeComponent();
            this.BackColor = PublicData.HexColor("#3e77e0");
            this.DoubleBuffered = true;
            thisForm = this;
            // Reading Handle creates the window handle here, before the form is shown, so it can
            // be published to the other classes at once.
            ThisParenthWnd = base.Handle;
            int result;
            // A non-numeric first argument leaves result at 0, giving IntPtr.Zero as host handle;
            // args must still hold at least six entries or indexing throws.
            int.TryParse(args[0].Trim(), out result);
            RootParenthWnd = new IntPtr(result);
            this.RootUrl = args[1];
            // Unlike args[0], this uses int.Parse, so a non-numeric mute argument throws.
            mute = int.Parse(args[4]);
            Tools.currentProcessId = args[5];
            LoginSkey = args[2];
            LoginAuthCode = args[3];
            // Tools.ChangeUserAgent always returns true, so the cookies are always written.
            if (Tools.ChangeUserAgent(LoginSkey, LoginAuthCode))
            {
                PublicData.LogString("skey : " + (string.IsNullOrEmpty(LoginSkey) ? "missing" : "set"));
                PublicData.LogString("authcode : " + (string.IsNullOrEmpty(LoginAuthCode) ? "missing" : "set"));
                WindowsApi.InternetSetCookie("http://gameportal.example", "skey", LoginSkey + ";path=/;expries=Thu,01-Jan-2020 00:00:01 GMT");
                WindowsApi.InternetSetCookie("http://gameportal.example", "authcode", LoginAuthCode + ";path=/;expries=Thu,01-Jan-2020 00:00:01 GMT");
            }
        }

        private void ClosWindows()
        {
            // The page is blanked first, then the form closes and both the message loop and the
            // application end.
            this.wb.Navigate("about:blank");
            base.Close();
            Application.ExitThread();
            Application.Exit();
        }

        /// <summary>
        /// A failed parse yields 0, e.g. "12" gives 12 and "abc" gives 0.
        /// </summary>
        public static int Convertint32(string value)
        {
            int result;
            int.TryParse(value, out result);
            return result;
        }

        private void FunBrowser_Load(object sender, EventArgs e)
        {
            WindowsApi.FunBrowserVolumeSet(mute);
            // The timer gets this form and the process id from args[5]; it is started before the
            // browser exists.
            new TimerForFunBrowser(this, Tools.currentProcessId).Start();
            this.wb = SubFormControls.CreateBrowser();
            base.Controls.Add(this.wb);
            this.wb.Navigate(this.RootUrl);
            // Fill docking replaces the location and size set in CreateBrowser.
            this.wb.Dock = DockStyle.Fill;
            this.wb.PreviewKeyDown += new PreviewKeyDownEventHandler(this.wb_PreviewKeyDown);
        }

        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ActiveCaption;
            base.ClientSize = new Size(0x15f, 0xc3);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "FunBrowser";
            this.ShowIcon = false;
            base.Load += new EventHandler(this.FunBrowser_Load);
            base.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void wb_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Calls alternate: with keycount 1 the key is handled and keycount doubles to 2; the
            // next call only resets it to 1.
            if (this.keycount == 2)
            {
                this.keycount = 1;
                return;
            }
            this.keycount += this.keycount;
            // F5 stays with the browser; every other key name, e.g. "Escape", goes to the host
            // with code 3.
            if (!e.KeyCode.ToString().Equals("F5"))
            {
                xSendMessage message = new xSendMessage();
                message.send(RootParenthWnd, e.KeyCode.ToString(), 3, ThisParenthWnd);
            }
        }

        /// <summary>
        /// All commands arrive as WM_COPYDATA with the command code in WParam: REFRESH_MESSAGE reloads
        /// the page, 4 closes the process, 5 repaints the form. Every message still reaches
        /// base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if ((m.Msg == WM_COPYDATA) && (m.WParam == (IntPtr)REFRESH_MESSAGE))
            {
                this.wb.Refresh();
            }
            if ((m.Msg == WM_COPYDATA) && (m.WParam == (IntPtr)4))
            {
                this.ClosWindows();
            }
            if ((m.Msg == WM_COPYDATA) && (m.WParam == (IntPtr)5))
            {
                this.Refresh();
            }
            base.WndProc(ref m);
        }

    }
}
