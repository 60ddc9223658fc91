/*
 * Starts an external browser process embedded in the main web panel and keeps track of each child
 * window it reports, so commands can be sent to all of them. CreateAppHost builds an
 * ApplicationHost through GetAppBrowser, which passes the main window handle, URL, login values,
 * mute flag and this process id on the command line, and then loads it. When a child process
 * starts or exits, the loaded and unloaded handlers add it to or remove it from two inverse
 * dictionaries, one keyed by window handle and one by host. The send methods walk those handles
 * and post a numeric command code to each child window.
 */
using CefSharp.WinForms;
using FunClass;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using GameBrowser.Properties;
using Options;

namespace GameBrowser
{
    class BrowserHost
    {
        public static string AppHostId = "CZXSADFR-DERF-QOZC-888-2222-KEHEI";

        /// <summary>
        /// Holds only the most recently created host; earlier ones stay in the panel and in the
        /// dictionaries.
        /// </summary>
        public static ApplicationHost appHost;//创建进程主窗口
        public static void CreateAppHost(string url, string ApplicationName)
        {
            GameBrowser.isBrowserType = true;
            appHost = GetAppBrowser(url, ApplicationName);
            // AutoLoadProcess is false, so the host is placed in the panel first and its process
            // is started explicitly afterwards.
            GameBrowser.MainWebPanel.Controls.Add(appHost);
            appHost.LoadProcess();
            appHost.BringToFront();
        }
        public static void isFunBrowserOpen(string URL)
        {
            // Codes 1 and 2 both open a separate form, 3 opens a tab and 5 takes the IE path; any
            // other code, including 4, does nothing.
            int FormtypeNum = BoxLifespanHandler.IsOpenWindowsType(URL);
            if (FormtypeNum == 1) //facebook
            {
                OpenWindowsToSunForm(URL);
            }
            else if (FormtypeNum == 2) //新窗口
            {
                OpenWindowsToSunForm(URL);
            }
            else if (FormtypeNum == 3)//标签栏
            {
                OpenWindowsToTab(URL);
            }
            else if (FormtypeNum == 5)//IE浏览器
            {
                OpenWindowsToIE(URL);
            }
        }
        /// <summary>
        /// 新窗口
        /// </summary>
        /// <param name="url"></param>
        public static void OpenWindowsToSunForm(string url)
        {
        }
        public static void OpenWindowsToTab(string url)
        {

        }
        public static void OpenWindowsToIE(string url)
        {
        }
        #region 方法
        public static ApplicationHost GetAppBrowser(string URL, string ApplicationName)
        {


            // Passed as the fifth argument: "1" when muted, "100" otherwise.
            string Mute = "100";
            if (GameBrowser.procHeard.mute)
            {
                Mute = "1";
            }

            // Eight space-separated values go to the child in a fixed order: main form handle,
            // URL, login skey, auth code, mute, this process id, and the two cookie names. None of
            // them is quoted, so a value containing a space adds extra separators.
            Process proc = Process.GetCurrentProcess();

            //各参数用空格隔开
            string args = GameBrowser.MainForm.Handle + " " + URL + " " + SetHttpCookie.LoginSkey + " " + SetHttpCookie.LoginAuthCode + " " + Mute + " " + proc.Id + " " + GameBrowser.Skeyname + " " + GameBrowser.AuthCodename;

            ApplicationHost host = new ApplicationHost();
            host.Name = AppHostId;                                            //子进程名称
            host.AutoLoadProcess = false;                                      //是否启动时直接加载，这里选择做控制，不直接加载
            host.HideApplicationTitleBar = true;                               //是否隐藏运用程序标题栏
            host.File = ApplicationName;                  //进程路径
            // These handlers are what fill and empty AppHost and AppClientId; without them the
            // broadcast methods find no children.
            host.ProcessLoaded += new EventHandler(host_ProcessLoaded);//进程启动事件
            host.ProcessUnLoaded += new EventHandler(host_ProcessUnLoaded);            //进程退出事件
            host.Arguments = args;
            host.Dock = DockStyle.Fill;

            return host;
        }

        public static void SendToAllFunBrowser()
        {
            // One sender is reused for every child here, sending code 5 with the main form handle
            // as the source.
            if (AppHost != null && AppHost.Count > 0)
            {
                xSendMessage xsend = new xSendMessage();
                foreach (IntPtr childWindow in AppHost.Keys)
                {
                    xsend.send(childWindow, "1", 5, GameBrowser.MainForm.Handle);
                }
            }
        }

        /// <summary>
        /// 发送刷新命令
        /// </summary>
        public static void CallFunBrowserReload()
        {
            // Checks the backing field directly: if AppHost has never been read, it is null and
            // nothing is sent. Code 33 is the reload command.
            if (_HostProcessList != null && _HostProcessList.Count > 0)
            {
                foreach (IntPtr childWindow in AppHost.Keys)
                {
                    xSendMessage xsend = new xSendMessage();
                    xsend.send(childWindow, "1", 33, GameBrowser.MainForm.Handle);
                }
            }
        }


        /// <summary>
        /// 关闭当前所有窗口
        /// </summary>
        public static void CloseAllFunBrowser()
        {
            // Same broadcast as reload but with code 4; children leave the maps only when their
            // unloaded event fires, not here.
            if (_HostProcessList != null && _HostProcessList.Count > 0)
            {
                foreach (IntPtr childWindow in AppHost.Keys)
                {
                    xSendMessage xsend = new xSendMessage();
                    xsend.send(childWindow, "1", 4, GameBrowser.MainForm.Handle);
                }
            }
        }

        //子进程载入
        public static void host_ProcessLoaded(object sender, EventArgs e)
        {
            ApplicationHost host = sender as ApplicationHost;
            // Dictionary.Add throws if the same handle or host is already registered, so a host
            // must unload before it can load again.
            AppHost.Add(host.MainWindowHandle, host);
            AppClientId.Add(host, host.MainWindowHandle);
        }
        //子进程退出
        static void host_ProcessUnLoaded(object sender, EventArgs e)
        {
            ApplicationHost host = sender as ApplicationHost;
            // Removal uses the handle read at this moment; Remove on a missing key just returns
            // false.
            AppHost.Remove(host.MainWindowHandle);
            AppClientId.Remove(host);
        }

        private static Dictionary<IntPtr, ApplicationHost> _HostProcessList;
        private static Dictionary<ApplicationHost, IntPtr> _ProcessListToClient;
        /// <summary>
        /// Created on first read, so callers going through the property never get null; the loaded
        /// and unloaded handlers keep this map and AppClientId as inverses.
        /// </summary>
        public static Dictionary<IntPtr, ApplicationHost> AppHost
        {
            get
            {
                if (_HostProcessList == null)
                {
                    _HostProcessList = new Dictionary<IntPtr, ApplicationHost>();
                }
                return _HostProcessList;
            }
        }
        public static Dictionary<ApplicationHost, IntPtr> AppClientId
        {
            get
            {
                if (_ProcessListToClient == null)
                {
                    _ProcessListToClient = new Dictionary<ApplicationHost, IntPtr>();
                }
                return _ProcessListToClient;
            }
        }
        #endregion
    }
}
