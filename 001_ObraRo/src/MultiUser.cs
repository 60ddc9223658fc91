namespace ObraRo
{
    using FunClass;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class MAppHost
    {
        private static Dictionary<IntPtr, ApplicationHost> _HostProcessList;
        public static Dictionary<IntPtr, ApplicationHost> AppHost
        {
            get { return _HostProcessList ?? (_HostProcessList = new Dictionary<IntPtr, ApplicationHost>()); }
        }
        private static Dictionary<ApplicationHost, IntPtr> _ProcessListToClient;
        public static Dictionary<ApplicationHost, IntPtr> AppClientId
        {
            get { return _ProcessListToClient ?? (_ProcessListToClient = new Dictionary<ApplicationHost, IntPtr>()); }
        }
        private string ApplicationName = AppDomain.CurrentDomain.BaseDirectory + "MultiUser";

        public ApplicationHost GetAppBrowser(string data)
        {
            var host = new ApplicationHost();
            host.AutoLoadProcess = false;
            host.HideApplicationTitleBar = true;
            host.File = ApplicationName;
            host.ProcessLoaded += host_ProcessLoaded;
            host.ProcessUnLoaded += host_ProcessUnLoaded;
            host.Arguments = data;
            host.Dock = DockStyle.Fill;
            return host;
        }

        public void host_ProcessLoaded(object sender, EventArgs e)
        {
            var host = sender as ApplicationHost;
            AppHost.Add(host.MainWindowHandle, host);
            AppClientId.Add(host, host.MainWindowHandle);
        }
        void host_ProcessUnLoaded(object sender, EventArgs e)
        {
            var host = sender as ApplicationHost;
            AppHost.Remove(host.MainWindowHandle);
            AppClientId.Remove(host);
        }
    }

    public class MultiUser : Form
    {
        private static WebBrowser iBrowser;
        public static Form thisForm;
        private IContainer components;

        private static bool isAdd = true;

        private static HeardPanel Hcont;           //標題和標題按鈕
        public const int WM_SYSCOMMAND = 274;
        public const int SC_MOVE = 61456;
        public const int HTCAPTION = 2;
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        public MultiUser(string rootParenth)
        {
            this.InitializeComponent();
            thisForm = this;
            this.BackColor = PublicData.HexColor("#3e77e0");
            this.FormClosed += new FormClosedEventHandler(this.MultiUser_FormClosed);
            iBrowser = new WebBrowser();
            this.Padding = new Padding(1);
            iBrowser.Dock = DockStyle.Fill;
            iBrowser.Name = "webBrowser2";
            iBrowser.TabIndex = 1;
            iBrowser.ObjectForScripting = this;
            iBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(iBrowser_DocumentCompleted);
            this.Controls.Add(iBrowser);
            Hcont = new HeardPanel(thisForm);
            Hcont.MouseDown += new MouseEventHandler(this.Heard_MouseDown);
            base.Controls.Add(Hcont);
            BSQLHandle sql_data = new BSQLHandle();
            String sql = "SELECT * FROM multiUser ORDER BY id DESC;";
            DataTable dt = sql_data.GetDataTable(sql);
            if (dt.Rows.Count >= 5)
            {
                isAdd=false;
            }
            else
            {
                isAdd = true;
            }
            sql_data = null;  
        }

        private static string SqlEscape(string value, char quote)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace(quote.ToString(), new string(quote, 2));
        }

        private void MultiUser_FormClosed(object sender, FormClosedEventArgs e)
        {
            BoxForm.isMulti = false;
            SetHttpCookie.Start();
        }
        private void iBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            SetTableList();
        }
        public void JsCall(string message)
        {
            if (isAdd) {
                if (message.Equals("1")) {
                    var form = new RegForm();
                    form.FormClosed += new FormClosedEventHandler(this.SubForm_FormClosed);
                    form.ShowDialog();
                    return;
                }
                if (message.Equals("0"))
                {
                    var form = new MLogin();
                    form.FormClosed += new FormClosedEventHandler(SubForm_FormClosed);
                    form.ShowDialog();
                    return;
                }      
            }
            else
            {
                MessageBox.Show("帳號數已滿！");
            }
        }
        private void SubForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            iBrowser.Navigate("http://cdn.example/fgc/newbox/html/multiuser.html");
        }
        private bool isRuning = false;
        public void CallBox(string message)
        {
            if (!isRuning)
            {
                isRuning = true;
                try
                {
                    BSQLHandle sql_data = new BSQLHandle();
                    String sql = "SELECT * FROM multiUser WHERE isauto =0 AND username= \"" + SqlEscape(message.Trim(), '"') + "\"";
                    DataTable dt = sql_data.GetDataTable(sql);
                    sql_data = null;
                    string password = null; string arguments = null;
                    if (dt.Rows.Count>0)
                    {
                        password =dt.Rows[0]["password"].ToString();
                        arguments = message + " " + FunEncode.desDecrypt(password) + " " + BoxForm.MainForm.Handle.ToString() + " " + PublicData.currentProcessId;
                        var psi = new ProcessStartInfo();
                        psi.FileName = "GameBrowser.exe";
                        psi.Arguments = arguments + " skey authcode " + message.Trim();
                        Process.Start(psi);
                        UpdateUser(message.Trim());
                    }
                    else
                    {
                       MessageBox.Show("帳號使用中");
                    }
                }
                finally
                {
                    // also when GameBrowser.exe cannot be started, so a later request is taken
                    isRuning = false;
                }
            }
        }
        public void CallBoxDeleteUser(string message)
        {
            DialogResult dr = MessageBox.Show("是否確定刪除這個帳號 : " + message + "？", "ObraRo", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr == DialogResult.Yes)
            {
                DeleteUser(message);
            }
        }
        private void CallJs(string jdata)
        {
            object[] args = new object[1];
            args[0] = jdata;
            iBrowser.Document.InvokeScript("addJsonData", args);
        }
        private void MultiUser_Load(object sender, EventArgs e)
        {
            iBrowser.Navigate("http://cdn.example/fgc/newbox/html/multiuser.html");
        }
        public void SetTableList()
        {
            DataTable dt = LoopData();
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i <= dt.Rows.Count - 1; i++)
                {
                    string jdata = "{\"user_name\" : \"" + dt.Rows[i]["username"].ToString() + "\" , \"uid\":\"" + dt.Rows[i]["password"].ToString() + "\" , \"ps\":\"" + dt.Rows[i]["ps"].ToString() + "\"  }";
                    CallJs(jdata);
                }
            }
        }
        public static DataTable LoopData()
        {
            BSQLHandle sql_data = new BSQLHandle();
            String sql = "SELECT * FROM multiUser WHERE username != \"" + SqlEscape(AppControls.UserName, '"') + "\" ORDER BY id DESC;";
            DataTable dt = sql_data.GetDataTable(sql);
            sql_data = null;
            return dt;
        }
        public static void AddUser(string username, string password)
        {
            BSQLHandle sql_data = new BSQLHandle(); 
            if (username.Equals(AppControls.UserName)|| username.Equals(AppControls.Login_Username))
            {
                MessageBox.Show("不能加入當前登陸帳戶！");
                return;
            }
            String sql = "SELECT * FROM multiUser WHERE username= \"" + SqlEscape(username, '"') + "\"";
            DataTable dt = sql_data.GetDataTable(sql);
            if (dt.Rows.Count>0)
            {
                MessageBox.Show("帳號已設置！");
                return;
            }
            //插入
            String sqlstring = "INSERT INTO multiUser ( username , password , isauto , ps )"+
                "VALUES ( '" + SqlEscape(username, '\'') + "' ,'" + SqlEscape(password, '\'') + "', '0' ,\"可用\");";
            sql_data.SQLiteInsertUpdateDelete(sqlstring);
            sql_data = null;  
        }
        public static void DeleteUser(string username)
        {
            BSQLHandle sql_data = new BSQLHandle();
            String sql = "DELETE FROM multiUser WHERE username= \"" + SqlEscape(username, '"') + "\"";
            sql_data.SQLiteInsertUpdateDelete(sql);
            sql_data = null;
            iBrowser.Url = new Uri(Path.Combine(PublicData.ResourcesPath,"html\\MultiUser.html"));
        }
        public static void UpdateUser(string username)
        {
            BSQLHandle sql_data = new BSQLHandle();
            String sql = "UPDATE multiUser SET isauto =1 , ps =\"使用中\" WHERE username= \"" + SqlEscape(username, '"') + "\"";
            sql_data.SQLiteInsertUpdateDelete(sql);
            sql_data = null;
            iBrowser.Navigate("http://cdn.example/fgc/newbox/html/multiuser.html");
        }
        public static void UpdateData()
        {
            if (iBrowser!=null)
            {
                try
                {
                    iBrowser.Navigate("http://cdn.example/fgc/newbox/html/multiuser.html");
                    iBrowser.Refresh();
                }
                catch { }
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
            this.SuspendLayout();
            // 
            // MultiUser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(554, 418);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MultiUser";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "分身設置";
            this.Load += new System.EventHandler(this.MultiUser_Load);
            this.ResumeLayout(false);

        }

    }
}
