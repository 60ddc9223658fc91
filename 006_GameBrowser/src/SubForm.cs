using CefSharp;
using CefSharp.WinForms;
using FunClass;
using ObraRo.Class.UserControlPackage.SetControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace GameBrowser
{
    /// <summary>
    /// Borderless child window hosting one page; it registers itself under its URL and handles its
    /// own resize and drag hit-testing.
    /// </summary>
    public class SubForm: Form
    {
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        private static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);

        [DllImport("wininet.dll", EntryPoint = "InternetSetCookie", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);

        [DllImport("ieframe.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool IESetProtectedModeCookie(string url, string name, string data, int flags);

        const int UrlmonOptionUseragent = 0x10000001;
        public static string userAgent= PublicData.GetUserAgent();

        private string sUrl;
        private int rw;
        private int rh;
        public static Point offset;

        private HeardPanel header;
        private FunWebBrowser xBrowser;
        private static ProgressIndicator progressIndicator = null;

        private System.ComponentModel.IContainer components = null;

        private Font PageFont = new Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));

        ReSize resize = new ReSize();
        public SubForm( string URL,int w,int h)
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            this.Closing += new CancelEventHandler(this_Closing);
            this.Load += new EventHandler(this.SubForm_Load);
            this.Padding = new System.Windows.Forms.Padding(1,1,1,1);
            this.BackColor = PublicData.HexColor("#3e77e0");
            this.TopLevel = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Icon = PublicData.IconImage;
            sUrl = URL;
            // The requested width minus 18 becomes the right edge used to place the window in
            // Load.
            rw = w -18;
            rh = h;

            // Removing before adding keeps one entry per URL, so a second window for the same URL
            // replaces the first instead of making Add throw on a duplicate key.
            OBJDictionary.SUBFORM.Remove(this.sUrl);
            OBJDictionary.SUBFORM.Add(this.sUrl, this);
            // This is a static field, so every new SubForm overwrites the value the others set.
            offset = new Point(w, h); //视图  

            this.ChangeUserAgent();

        }
        /// <summary>
        /// The browser is disposed only once; the null check keeps a second Closing from touching a
        /// disposed control.
        /// </summary>
        private void this_Closing(object sender, CancelEventArgs e)
        {
            if (xBrowser != null)
            {
                OBJDictionary.GET_SUBFORM.Remove(this.sUrl);
                xBrowser.Dispose();
                xBrowser = null;
            }
     
        }

        private void SubForm_Load(object sender, EventArgs e)
        {
            if (sUrl == PublicData.RootServiceUrl
                || sUrl == PublicData.RootGiftUrl 
                || sUrl == PublicData.RootMemberUrl || 
                sUrl == PublicData.RootPointUrl)
            {
                this.Size = new Size(1200, 900);
            }
            else
            {
                this.Size = new Size(600, 900);
            }

            // These host checks run after the fixed-URL sizes and override them.
            if (sUrl.IndexOf("facebook.com") >= 0)
            {
                this.Size = new Size(1280, 700);
            }

            if (sUrl.IndexOf("6spay.com") >= 0)
            {
                this.Size = new Size(1280, 700);
            }

            // Right-aligns the window against rw; with w 1218 (so rw 1200) and a 600-wide window,
            // X is 600.
            this.Location = new Point(rw - this.Size.Width , 0);


            xBrowser = new FunWebBrowser();
            xBrowser.Dock = DockStyle.Fill;
            xBrowser.Location = new Point(3, 48);
            xBrowser.MinimumSize = new Size(20, 20);
            xBrowser.Size = new Size(1207, 546);
            xBrowser.TabIndex = 1;
            xBrowser.ScriptErrorsSuppressed = true;
            xBrowser.Margin = new Padding(0);
            xBrowser.BeforeNewWindow += new EventHandler(this.webBrowser_BeforeNewWindow);
            xBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.DocumentCompleted);
            xBrowser.Navigated += new WebBrowserNavigatedEventHandler(this.xBrowser_Navigated);
       

            header = new HeardPanel(this);
            header.MouseDown += new MouseEventHandler(this.Heard_MouseDown);

            this.Controls.Add(xBrowser);
            this.Controls.Add(header);
            xBrowser.Navigate(sUrl);

            // The indicator is static and shared, so the latest SubForm to load owns the instance
            // that the navigation handlers show and hide.
            progressIndicator = BoxProgress.GetProgressIndicator();
            progressIndicator.Location = new Point(2, (header.Size.Height - progressIndicator.Height) / 2);
            progressIndicator.CircleColor = PublicData.HexColor("#999999");
            progressIndicator.Visible = true;
            progressIndicator.Start();
            header.Controls.Add(progressIndicator);

        }

        private void xBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            progressIndicator.Visible = true;
            progressIndicator.Start();
        }
        private void DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Product pages get a smaller, centred window when they finish loading, whatever size
            // Load chose.
            if (e.Url.ToString().IndexOf("action=Product") >= 0)
            {
                this.Size = new Size(900, 700);
                this.CenterToScreen();
                this.Refresh();
            }

            progressIndicator.Visible = false;
            progressIndicator.Stop();

        }
        /// <summary>
        /// Cancels the popup and loads its URL in the same browser, so links never open a second
        /// window.
        /// </summary>
        public void webBrowser_BeforeNewWindow(object sender, System.EventArgs e)
        {
            WebBrowserExtendedNavigatingEventArgs args = e as WebBrowserExtendedNavigatingEventArgs;
            FunWebBrowser browser = (FunWebBrowser)sender;
            args.Cancel = true;
            browser.Navigate(args.Url);
        }
        /// <summary>
        /// Answers WM_NCHITTEST (0x0084) itself so the borderless window gets resize edges and a
        /// 32-pixel drag strip at the top; other messages fall through to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // lParam packs screen X in the low 16 bits and Y in the high 16 bits; for example
            // 0x01F40064 gives X 100 and Y 500, which is then turned into client coordinates.
            int x = (int)(m.LParam.ToInt64() & 0xFFFF);
            int y = (int)((m.LParam.ToInt64() & 0xFFFF0000) >> 16);
            Point mousePoint = this.PointToClient(new Point(x, y));

            if (m.Msg == 0x0084)
            {
                string position = resize.getMousePosition(mousePoint, this);
                switch (position)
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
                    // An empty position means the point is off every edge: the top 32 pixels act
                    // as a caption for dragging, and the rest is the client area.
                    case "":
                        m.Result = mousePoint.Y < 32 ? (IntPtr)HitTest.HTCAPTION : (IntPtr)HitTest.HTCLIENT;
                        return;
                }

            }

            // Message 0x0128 is swallowed here and never reaches the base handler.
            if (m.Msg == 0x0128)
            {
                return;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// The window is hidden first so it disappears before the short pause and the close that
        /// follows.
        /// </summary>
        public void Close_Click(object sender, EventArgs e)
        {
            this.Hide();
            Thread.Sleep(50);
            this.Close();
        }

        private void Heard_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A press on the header image returns before the drag starts, so the image's own
                // click can handle it.
                if (header.GetImageRect(e.X, e.Y) == 1) return;
                // Releasing capture and then sending SC_MOVE + HTCAPTION starts the system move
                // loop, which drags the window.
                ReleaseCapture();
                SendMessage(this.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
            }
        }
        public void ChangeUserAgent()
        {
            // Sets the process-wide urlmon user agent, which affects every browser in the process,
            // not only this window.
            SubForm.UrlMkSetSessionOption(SubForm.UrlmonOptionUseragent, userAgent ,userAgent.Length, 0);
            WindowsApi.InternetSetCookie("http://portal.example","clienttype","1;path=/;expries=Thu,01-Jan-2020 00:00:01 GMT");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 340);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SubForm";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }


    }//class
}//ns
