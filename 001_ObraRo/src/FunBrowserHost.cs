using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using FunClass;

namespace ObraRo
{
    internal class FunBrowserHost
    {
        private static Dictionary<IntPtr, ApplicationHost> _HostProcessList = null;

        private static String ApplicationName = AppDomain.CurrentDomain.BaseDirectory + "FunBrowser";
        public static string AppHostId = "CZXSADFR-DERF-QOZC-888-1009-KEHEI";

        private static Dictionary<ApplicationHost, IntPtr> _ProcessListToClient = null;

        public static void isFunBrowserOpen(string URL)
        {
            // Mode values 1 and 2 both open a sub-form, 3 opens a Chromium tab and 5 opens the
            // external helper process; any other value does nothing.
            int IsOpenWindows = BoxLifespanHandler.IsOpenWindowsType(URL);
            if (IsOpenWindows == 1)
            {
                OpenWindowsToSunForm(URL.ToString());
            }
            else

                if (IsOpenWindows == 2)
            {
                OpenWindowsToSunForm(URL.ToString());
            }
            else if (IsOpenWindows == 3)
            {
                OpenWindowsToTab(URL.ToString());
            }
            else if (IsOpenWindows == 5)
            {
                OpenWindowsToIE(URL.ToString());
            }
        }

        public static void OpenWindowsToSunForm(string url)
        {
            FunctionAchieve bf = new FunctionAchieve();
            bf.OpenSubFormInGame(url.ToString());
        }

        public static void OpenWindowsToTab(string url)
        {
            BoxBrowser bf = new BoxBrowser();
            CefSharp.WinForms.ChromiumWebBrowser r = bf.GetBrowser(url.ToString(), BoxForm.MainForm);
            FunPanelControls.xCreateNewTabPanel(url.ToString(), r, null);
        }

        public static void OpenWindowsToIE(string url)
        {
            ApplicationHost r = GetAppBrowser(url);
            FunPanelControls.xCreateNewTabPanel(url, null, r);
        }

        /// <summary>
        /// Builds a helper-process host without starting it; the helper gets its settings as
        /// space-separated command-line arguments, so their order must match what the helper
        /// expects.
        /// </summary>
        public static ApplicationHost GetAppBrowser(string URL)
        {
            // The mute flag is passed as "1" when muted and "100" otherwise.
            string MuteIsOpen = "100";
            if (BoxForm.procHeard.mute)
            {
                MuteIsOpen = "1";
            }
            // The URL is escaped because a space or quote in it would shift the positions of every
            // later argument.
            string AbsoluteUrl = BoxForm.MainForm.Handle + " " + EscapeUrlArgument(URL) + " " + SetHttpCookie.LoginSkey + " " +
                                 SetHttpCookie.LoginAuthCode + " " + MuteIsOpen.ToString() +
                                 " " + PublicData.currentProcessId;
            ApplicationHost newhost = new ApplicationHost();
            newhost.Name = AppHostId;
            newhost.AutoLoadProcess = false;
            newhost.HideApplicationTitleBar = true;
            newhost.File = ApplicationName;
            newhost.ProcessLoaded += host_ProcessLoaded;
            newhost.ProcessUnLoaded += host_ProcessUnLoaded;
            newhost.Arguments = AbsoluteUrl;
            newhost.Dock = DockStyle.Fill;
            return newhost;
        }

        /// <summary>
        /// Only whitespace, control characters and '"' are percent-encoded; everything else passes
        /// through unchanged, e.g. "a b" becomes "a%20b".
        /// </summary>
        private static string EscapeUrlArgument(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            var sb = new StringBuilder(url.Length);
            foreach (char c in url)
            {
                if (char.IsWhiteSpace(c) || char.IsControl(c) || c == '"')
                    sb.Append(Uri.EscapeDataString(c.ToString()));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public static void SendToAllFunBrowser()
        {
            if (AppHost != null && AppHost.Count > 0)
            {
                var r = new xSendMessage();
                foreach (IntPtr key in AppHost.Keys)
                {
                    // Every running helper gets message code 5, with this window's handle as the
                    // sender.
                    r.send(key, "1", 5, BoxForm.ThisHwnd);
                }
            }
        }

        public static void CloseAllFunBrowser()
        {
            if (_HostProcessList != null && _HostProcessList.Count > 0)
            {
                foreach (IntPtr key in AppHost.Keys)
                {
                    var r = new xSendMessage();
                    r.send(key, "1", 4, BoxForm.ThisHwnd);
                }
            }
        }

        /// <summary>
        /// Each host is registered both by its window handle and by itself, so the two maps stay in
        /// step; adding a handle that is already present throws.
        /// </summary>
        public static void host_ProcessLoaded(object sender, EventArgs e)
        {
            ApplicationHost host = sender as ApplicationHost;
            AppHost.Add(host.MainWindowHandle, host);
            AppClientId.Add(host, host.MainWindowHandle);
        }

        /// <summary>
        /// The host is removed from both maps, mirroring host_ProcessLoaded.
        /// </summary>
        private static void host_ProcessUnLoaded(object sender, EventArgs e)
        {
            ApplicationHost host = sender as ApplicationHost;
            AppHost.Remove(host.MainWindowHandle);
            AppClientId.Remove(host);
        }

        /// <summary>
        /// Created lazily and touched only from the static members here, with no locking.
        /// </summary>
        public static Dictionary<IntPtr, ApplicationHost> AppHost
        {
            get
            {
                if (_HostProcessList == null)
                    _HostProcessList = new Dictionary<IntPtr, ApplicationHost>();
                return _HostProcessList;
            }
        }

        public static Dictionary<ApplicationHost, IntPtr> AppClientId
        {
            get
            {
                if (_ProcessListToClient == null)
                    _ProcessListToClient = new Dictionary<ApplicationHost, IntPtr>();
                return _ProcessListToClient;
            }
        }
    }
}
