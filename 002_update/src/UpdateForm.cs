/*
 * Runs the update in a borderless window that shows a local HTML page, a marquee progress bar and
 * a custom header. The constructor copies the command-line arguments into static fields. Once the
 * window is shown, a background thread passes the download directory and process id to
 * RunProcese.Start. Its callback returns to the UI thread through BeginInvoke. On success it
 * starts ServiceCont, writes registry data for StartUpPath through RegisteredSet, and offers to
 * launch that program. On failure it shows the error and ends the process. Dragging the header
 * moves the window.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using FunClass;

namespace update
{
    public partial class UpdateForm : Form
    {

        /// <summary>
        /// The page path is built from the executable's base directory, so it does not depend on
        /// the current working directory.
        /// </summary>
        private string htmlDownloading = AppDomain.CurrentDomain.BaseDirectory + @"Resources\html\patch.html";

        //应用程序启动目录
        public static string StartUpPath;
        //下载路径目录
        private static string DownloadDIR;
        private WebBrowser web;
        //进度条参数
        public static ProgressBar progressBar;

        public static Form thisForm;

        public static string processId;

        public static string VersionDoc;
        //自己的封装的上位机头部

        public static HeardPanel header;

        //创建线程运行上位机功能函数
        private Thread thisThread;

        public UpdateForm(string[] arg)
        {
            InitializeComponent();
            this.Icon = PublicData.IconImage;
            //双缓冲以及部分控件优化
            this.SetStyle(ControlStyles.UserPaint
               | ControlStyles.ResizeRedraw
               | ControlStyles.SupportsTransparentBackColor
               | ControlStyles.AllPaintingInWmPaint
               | ControlStyles.OptimizedDoubleBuffer
               , true);
            this.DoubleBuffered = true;

            //界面的颜色
            this.BackColor = System.Drawing.ColorTranslator.FromHtml("#3e77e0");
            // The static ThisClose and the update callback use this reference, because neither has
            // an instance to work from.
            thisForm = this;

            //如果从略参数
            if (arg == null || arg.Length < 1)
            {
                // Without arguments, StartBoxProcess launches Gamebox.exe relative to the working
                // directory, and confirming its message box ends the process through ThisClose.
                StartUpPath = "Gamebox.exe";
                StartBoxProcess();
            }
            // The arguments are positional: process id, download directory, program to launch,
            // then version text.
            processId = arg[0];//这个是主程序传过来的函数能检测主程序是否关闭用来直接更新
            DownloadDIR = arg[1];//下载路径目录
            StartUpPath = arg[2];//运行应用程序目
            VersionDoc = arg[3];

        }


        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        private const int WM_SYSCOMMAND = 0X0112;  //操作消息
        private const int WS_MINIMIZEBOX = 0x00020000; // 最小化按钮
        private const int WS_SYSMENU = 0x00080000;     // 窗体菜单,包含关闭等按钮

        public const int TZ_WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0XF010;
        public const int HTCAPTION = 0x0002;
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // The DesignMode check keeps the designer's window style unchanged. At run time
                // the bit is added both as a window style (minimize box) and as a class style,
                // where the same value is CS_DROPSHADOW.
                if (!this.DesignMode)
                {
                    cp.ClassStyle |= WS_MINIMIZEBOX;
                    cp.Style |= WS_MINIMIZEBOX;
                }
                return cp;
            }
        }
        private void UpdateForm_Load(object sender, EventArgs e)
        {
            this.web = new WebBrowser();
            this.web.Dock = DockStyle.Fill;
            this.web.ScriptErrorsSuppressed = true;

            this.web.IsWebBrowserContextMenuEnabled = false;
            this.web.AllowWebBrowserDrop = false;
            this.web.WebBrowserShortcutsEnabled = false;
            //禁用浏览器滚动条
            this.web.ScrollBarsEnabled = false;
            this.Controls.Add(this.web);
            this.web.Navigate(this.htmlDownloading);//连接本地文件
            //进度条
            progressBar = new ProgressBar();

            // Progress Bar
            progressBar.Dock = DockStyle.Bottom;
            progressBar.Name = "progressBar1";
            progressBar.TabIndex = 0;
            // The marquee style animates without any value updates, so the update thread never has
            // to report numeric progress.
            progressBar.Style = ProgressBarStyle.Marquee;
            //透明装饰panel

            header = new HeardPanel(this);
            header.MouseDown += new MouseEventHandler(Heard_MouseDown);

            this.Controls.Add(progressBar);
            this.Controls.Add(header);
        }

        /// <summary>
        /// Kill runs after the normal shutdown calls, so the process ends even though the update
        /// thread is a foreground thread.
        /// </summary>
        public static void ThisClose()
        {
            thisForm.Hide();
            Thread.Sleep(3);
            thisForm.Close();
            Application.ExitThread();
            Application.Exit();
            Process.GetCurrentProcess().Kill();
        }

        private void UpdateForm_Show(object sender, EventArgs e)
        {
            //开始执行更新 需要线程操作不然会导致前台进度条不工作
            thisThread = new Thread(StartThread);
            // The thread starts in Shown rather than Load, so the window is already visible when
            // the update begins.
            thisThread.Start();
        }
        private void StartThread()
        {
            RunProcese rp = new RunProcese();
            rp.onCallBack += new RunProcese.RunEventHandler(cp_onCallBack);
            // RunProcese raises onCallBack on this worker thread, which is why the handler
            // marshals its work to the UI thread.
            rp.Start(DownloadDIR, processId);
        }



        //回调更新
        private void cp_onCallBack(object sender, RunEvent e)
        {
            if (e.isstat)
            {//复制完毕开始运行程序
                // isstat chooses the branch. The success branch runs in this order: start the
                // service, write the registry entry for StartUpPath, then prompt to launch.
                if (thisForm.InvokeRequired)
                    thisForm.BeginInvoke((MethodInvoker)delegate ()
                    {

                        ServiceCont cm = new ServiceCont();
                        cm.Start();

                        //创建注册表
                        RegisteredSet rs = new RegisteredSet();
                        rs.stat(StartUpPath);
                        StartBoxProcess();
                    });
            }
            else
            {//报错
                if (thisForm.InvokeRequired)
                    thisForm.BeginInvoke((MethodInvoker)delegate ()
                    {
                        // After the dialog is confirmed, the error is shown again and ThisClose
                        // ends the process.
                        DialogResult result = MessageBox.Show(e.ErrorMessage, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        if (result == DialogResult.OK)
                        {
                            MessageBox.Show(e.ErrorMessage);
                            ThisClose();
                        }
                    });

            }
        }
        //启动盒子进程 
        public void StartBoxProcess()
        {

            DialogResult result = MessageBox.Show("更新完成！", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            if (result == DialogResult.OK)
            {
                //启动
                try
                {
                    ProcessStartInfo sStartInfo = new ProcessStartInfo(StartUpPath);
                    // A failed launch is ignored, so ThisClose still runs after the user confirms.
                    Process.Start(sStartInfo);
                }
                catch { }
                ThisClose();
            }
        }


        private void Heard_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)//判断是否点击鼠标左键
            {
                //关闭 悬停
                int i = header.GetImageRect(e.X, e.Y);
                // A hit result of 1 from GetImageRect returns early, so that click is not turned
                // into a window drag.
                if (i == 1)
                {
                    return;
                }

                // Mouse capture must be released before the move command, so that the system's
                // move loop can take over the mouse.
                ReleaseCapture();//释放鼠标
                // SC_MOVE plus HTCAPTION drags the borderless window as if by its title bar.
                SendMessage(this.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);//让操作系统认为标题栏被按下
            }
        }

    }
}
