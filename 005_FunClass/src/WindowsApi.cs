using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace FunClass
{
    /// <summary>
    /// The Windows calls the launcher's parts share (user32, wininet, urlmon, winmm), and the
    /// helpers built on them.
    /// </summary>
    public static class WindowsApi
    {
        private const int UrlmonOptionUseragent = 0x10000001;
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;
        private const int SWP_SHOWWINDOW = 0x40;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int RegisterWindowMessage(string lpString);
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int uFlags);
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(int Description, int ReservedValue);
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr FindFirstUrlCacheEntry(string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref int lpcbCacheEntryInfo);
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool FindNextUrlCacheEntry(IntPtr hFind, IntPtr lpNextCacheEntryInfo, ref int lpcbCacheEntryInfo);
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeleteUrlCacheEntry(IntPtr lpszUrlName);
        [DllImport("wininet.dll")]
        private static extern bool FindCloseUrlCache(IntPtr hEnumHandle);
        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        private static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);
        /// <summary>With a zero handle these read and set this program's own sound volume.</summary>
        [DllImport("winmm.dll")]
        internal static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);
        [DllImport("winmm.dll")]
        internal static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

        /// <summary>
        /// Broadcast by a second start to tell the running launcher that a link waits in
        /// PublicData.GetWebhttp.
        /// </summary>
        public static readonly int WM_MY_MSG = RegisterWindowMessage("ObraRo_WM_MY_MSG");

        /// <summary>
        /// Sets the user agent for every later urlmon request of this process (so before the first
        /// Navigate) and marks the portal's cookies as coming from the client.
        /// </summary>
        public static void ChangeUserAgent(string cookieUrl = "http://portal.example")
        {
            string userAgent = PublicData.GetUserAgent();
            UrlMkSetSessionOption(UrlmonOptionUseragent, userAgent, userAgent.Length, 0);
            InternetSetCookie(cookieUrl, "clienttype", "1;path=/;expries=Thu,01-Jan-2020 00:00:01 GMT");
        }

        public static bool IsConnectInternet()
        {
            return InternetGetConnectedState(0, 0);
        }

        /// <summary>
        /// Deletes every entry of the WebBrowser (wininet) cache. True once the cache has been gone
        /// through; an entry that can't be deleted stays.
        /// </summary>
        public static bool DeleteIECache()
        {
            int size = 0;
            FindFirstUrlCacheEntry(null, IntPtr.Zero, ref size);
            if (size <= 0)
            {
                return true;
            }
            int capacity = size;
            IntPtr entry = Marshal.AllocHGlobal(capacity);
            try
            {
                IntPtr find = FindFirstUrlCacheEntry(null, entry, ref size);
                bool more = find != IntPtr.Zero;
                while (more)
                {
                    // INTERNET_CACHE_ENTRY_INFO starts with dwStructSize, then lpszSourceUrlName.
                    DeleteUrlCacheEntry(Marshal.ReadIntPtr(entry, IntPtr.Size));
                    size = capacity;
                    more = FindNextUrlCacheEntry(find, entry, ref size);
                    if (!more && size > capacity)
                    {
                        capacity = size;
                        entry = Marshal.ReAllocHGlobal(entry, (IntPtr)capacity);
                        more = FindNextUrlCacheEntry(find, entry, ref size);
                    }
                }
                if (find != IntPtr.Zero)
                {
                    FindCloseUrlCache(find);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(entry);
            }
            return true;
        }

        /// <summary>
        /// The control of this program that has the keyboard focus, or null when none of its
        /// windows is active.
        /// </summary>
        public static Control GetFocusedControl()
        {
            Form form = Form.ActiveForm;
            if (form == null)
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open.ContainsFocus)
                    {
                        form = open;
                    }
                }
            }
            Control control = form;
            while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
            {
                control = ((ContainerControl)control).ActiveControl;
            }
            return control;
        }

        public static Point GetTextLength(string text, Font font)
        {
            int width = TextRenderer.MeasureText(text, font).Width;
            int height = TextRenderer.MeasureText(text, font).Height;
            return new Point(width, height);
        }

        /// <summary>
        /// Full screen: hides the taskbar and stretches the window over the whole screen, with its
        /// top hideHeight pixels (the bars) pushed above it. height is the taskbar's height plus
        /// hideHeight, what the window grows past the working area.
        /// </summary>
        public static void HideTaskBar(int hideHeight, int height, IntPtr formHandle)
        {
            ShowWindow(FindWindow("Shell_TrayWnd", null), SW_HIDE);
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            SetWindowPos(formHandle, IntPtr.Zero, 0, -hideHeight, Screen.PrimaryScreen.Bounds.Width, area.Height + height, SWP_SHOWWINDOW);
        }

        /// <summary>Shows the taskbar again; the caller puts its window back.</summary>
        public static void ShowTaskBar(IntPtr formHandle)
        {
            ShowWindow(FindWindow("Shell_TrayWnd", null), SW_SHOW);
        }

        /// <summary>
        /// Sets this (FunBrowser) program's sound to the host's: mute is a percentage of full
        /// volume, 1 when the host is muted and 100 when not.
        /// </summary>
        public static void FunBrowserVolumeSet(int mute)
        {
            uint level = (uint)(0xFFFF * mute / 100);
            waveOutSetVolume(IntPtr.Zero, level | (level << 16));
        }
    }
}
