namespace ObraRo
{
    using FunClass;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public partial class RegForm : Form
    {
        private IContainer components;
        private static HeardPanel Hcont;           //標題和標題按鈕
        private static Form thisForm;
        public const int WM_SYSCOMMAND = 274;
        public const int SC_MOVE = 61456;
        public const int HTCAPTION = 2;
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        private static ProgressIndicator progressIndicator;     //load圖標
        private string tmpPasswd;
        private string tmpUsername;
        private static string regURL = "https://login.example/part/box/login.php#register";
        private string skey;
        private string authcode;
        private string UserName;
        private WebBrowser webBrowser1;

        public RegForm()
        {
            this.InitializeComponent();
            this.Padding = new Padding(1);
            thisForm = this;
            Hcont = new HeardPanel(thisForm);
            Hcont.MouseDown += new MouseEventHandler(this.Heard_MouseDown);
            base.Controls.Add(Hcont);
            this.BackColor = PublicData.HexColor("#3e77e0");
        }

        private void RegForm_Load(object sender, EventArgs e)
        {
            progressIndicator = BoxProgress.GetProgressIndicator();
            Hcont.Controls.Add(progressIndicator);
            webBrowser1.Navigating += new WebBrowserNavigatingEventHandler(webBrowser1_Navigating);
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
            BeforeNavigate2Sink.Connect(webBrowser1, WebBrowser_BeforeNavigate2);
            webBrowser1.Navigate(regURL);
        }
        private void RegForm_FormClosing(object sender, FormClosingEventArgs e)
        {

        }
        private void webBrowser1_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (e.Url.ToString().IndexOf("http://failure") == 0)
            {
                webBrowser1.Navigate(regURL);
                progressIndicator.Visible = false;
            }
        }
        public static ProgressIndicator GetProgressIndicator()
        {
            return new ProgressIndicator
            {
                CircleColor = PublicData.HexColor("#3e77e0"),
                ShowText = false,
                Margin = new Padding(30),
                Padding = new Padding(30),
                AnimationSpeed = 75,
                NumberOfCircles = 6,
                NumberOfVisibleCircles = 6,
                Size = new Size(15, 15),
                CircleSize = 0.9F
            };
        }
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            CookieGet(webBrowser1.Document.Cookie);
            if (skey != null && authcode != null && UserName != null && UserName.Equals(tmpUsername) && tmpPasswd != null)
            {
                MultiUser.AddUser(UserName, FunEncode.EnCdoe(tmpPasswd.Trim()));
                skey = null;
                authcode = null;
                tmpUsername = null;
                tmpPasswd = null;
                Close();
            }

        }
        private void CookieGet(string _cookie)
        {
            if (_cookie != null)
            {
                var cookies = _cookie.Split(';');
                foreach (string cookie in cookies)
                {
                    if (cookie.Trim().IndexOf("skey=") == 0)
                    {
                        var pair = cookie.Trim().Split(new[] { '=' }, 2);
                        skey = PublicData.URLDecode(pair[1].Trim());
                    }
                    if (cookie.Trim().IndexOf("authcode=") == 0)
                    {
                        var pair = cookie.Trim().Split(new[] { '=' }, 2);
                        authcode = PublicData.URLDecode(pair[1].Trim());
                    }
                    if (cookie.Trim().IndexOf("pellarel_username=") == 0)
                    {
                        var pair = cookie.Trim().Split(new[] { '=' }, 2);
                        UserName = PublicData.URLDecode(pair[1].Trim());
                    }
                }
            }
        }
        private void WebBrowser_BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
        {
            progressIndicator.Visible = false;
            progressIndicator.Start();
            if (PostData != null)
            {
                string postText = System.Text.Encoding.ASCII.GetString(PostData as byte[]);
                GetUsernameAndPasswd(postText);
            }
        }
        private void GetUsernameAndPasswd(string value)
        {
            if (value.IndexOf('&') > 0)
            {
                var fields = value.Split('&');
                foreach (string field in fields)
                {
                    if (field.IndexOf("password=") == 0)
                    {
                        string[] pair = field.Split('=');
                        if (pair[1].Length > 0)
                        {
                            tmpPasswd = pair[1];
                        }
                    }
                    if (field.IndexOf("username=") == 0)
                    {
                        string[] pair = field.Split('=');
                        if (pair[1].Length > 0)
                        {
                            tmpUsername = pair[1];
                        }
                    }
                }
            }
        }
        private void Heard_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (Hcont.GetImageRect(e.X, e.Y) == 1)
                {
                    return;
                }
                else
                {
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
                }
            }
        }
        protected override void Dispose(bool disposing)//释放窗体中非托管的资源
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(422, 300);
            this.webBrowser1.TabIndex = 0;
            // 
            // RegForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(350, 258);
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RegForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RegForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.RegForm_Load);
            this.ResumeLayout(false);

        }
    }
}
