/*
 * Routes a URL to a kind of window by the mode that BoxLifespanHandler.IsOpenWindowsType assigns
 * to it, and tracks tabs hosted by the external FunBrowser process. Modes 1 and 2 open a sub-form,
 * mode 3 opens a Chromium tab from BoxBrowser, and mode 5 opens an ApplicationHost tab; any other
 * mode does nothing. GetAppBrowser configures a host whose command line carries the main window
 * handle, the escaped URL, the login skey and auth code, a mute flag and the current process id.
 * As hosted processes load and unload, two lazily created dictionaries map each host's window
 * handle to the host and back, and the broadcast methods message every handle in that map.
 */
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

        /// <summary>
        /// The helper executable's path in the program folder, given without an extension.
        /// </summary>
        private static String ApplicationName = AppDomain.CurrentDomain.BaseDirectory + "FunBrowser";
        /// <summary>
        /// Assigned as the Name of every host that GetAppBrowser creates.
        /// </summary>
        public static string AppHostId = "CZXSADFR-DERF-QOZC-888-1009-KEHEI";

        private static Dictionary<ApplicationHost, IntPtr> _ProcessListToClient = null;

        public static void isFunBrowserOpen(string URL)
        {
            int type = BoxLifespanHandler.IsOpenWindowsType(URL);
            if (type == 1)
            {
                OpenWindowsToSunForm(URL);
            }
            else

                if (type == 2)
            {
                OpenWindowsToSunForm(URL);
            }
            else if (type == 3)
            {
                OpenWindowsToTab(URL);
            }
            else if (type == 5)
            {
                OpenWindowsToIE(URL);
            }
        }

        public static void OpenWindowsToSunForm(string url)
        {
            FunctionAchieve achieve = new FunctionAchieve();
            achieve.OpenSubFormInGame(url);
        }

        public static void OpenWindowsToTab(string url)
        {
            BoxBrowser boxBrowser = new BoxBrowser();
            CefSharp.WinForms.ChromiumWebBrowser browser = boxBrowser.GetBrowser(url, BoxForm.MainForm);
            FunPanelControls.xCreateNewTabPanel(url, browser, null);
        }

        public static void OpenWindowsToIE(string url)
        {
            ApplicationHost host = GetAppBrowser(url);
            FunPanelControls.xCreateNewTabPanel(url, null, host);
        }

        public static ApplicationHost GetAppBrowser(string URL)
        {
            // The flag is 1 when the main window is muted and 100 otherwise.
            string MuteIsOpen = "100";
            if (BoxForm.procHeard.mute)
            {
                MuteIsOpen = "1";
            }
            // Arguments are separated by spaces, which is why the URL is escaped; the login values
            // are inserted unescaped.
            string arguments = BoxForm.MainForm.Handle + " " + EscapeUrlArgument(URL) + " " + SetHttpCookie.LoginSkey + " " +
                                 SetHttpCookie.LoginAuthCode + " " + MuteIsOpen +
                                 " " + PublicData.currentProcessId;
            ApplicationHost newhost = new ApplicationHost();
            newhost.Name = AppHostId;
            newhost.AutoLoadProcess = false;
            newhost.HideApplicationTitleBar = true;
            newhost.File = ApplicationName;
            newhost.ProcessLoaded += host_ProcessLoaded;
            newhost.ProcessUnLoaded += host_ProcessUnLoaded;
            newhost.Arguments = arguments;
            newhost.Dock = DockStyle.Fill;
            return newhost;
        }

        /// <summary>
        /// Percent-encodes only whitespace, control characters and double quotes, one character at
        /// a time, so a b"c becomes a%20b%22c. Everything else, including existing % signs, is
        /// kept, and null or empty input is returned unchanged.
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

        /// <summary>
        /// Sends message number 5 with payload "1" to every loaded host window, giving
        /// BoxForm.ThisHwnd as the sender.
        /// </summary>
        public static void SendToAllFunBrowser()
        {
            if (AppHost != null && AppHost.Count > 0)
            {
                var message = new xSendMessage();
                foreach (IntPtr key in AppHost.Keys)
                {
                    message.send(key, "1", 5, BoxForm.ThisHwnd);
                }
            }
        }

        public static void CloseAllFunBrowser()
        {
            // Checks the backing field, so no dictionary is created when no host was ever loaded;
            // it then sends message number 4 to each host window.
            if (_HostProcessList != null && _HostProcessList.Count > 0)
            {
                foreach (IntPtr key in AppHost.Keys)
                {
                    var message = new xSendMessage();
                    message.send(key, "1", 4, BoxForm.ThisHwnd);
                }
            }
        }

        /// <summary>
        /// Registers the host under its main window handle in both maps. A second load with the
        /// same handle makes Add throw.
        /// </summary>
        public static void host_ProcessLoaded(object sender, EventArgs e)
        {
            ApplicationHost host = sender as ApplicationHost;
            AppHost.Add(host.MainWindowHandle, host);
            AppClientId.Add(host, host.MainWindowHandle);
        }

        private static void host_ProcessUnLoaded(object sender, EventArgs e)
        {
            ApplicationHost host = sender as ApplicationHost;
            // Removal uses the handle the host reports at unload time, which must match the handle
            // recorded at load for the entry to be removed.
            AppHost.Remove(host.MainWindowHandle);
            AppClientId.Remove(host);
        }

        /// <summary>
        /// Created on first access and keyed by each hosted process's main window handle.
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
