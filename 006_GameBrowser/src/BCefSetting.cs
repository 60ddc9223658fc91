/*
 * Prepares per-user browser state and starts CefSharp for the process. Init copies the launch
 * arguments into shared static fields and the GameBrowser statics, derives the user type from the
 * id, and rebuilds the user's cache and cookie folders through DirSet. It then builds CefSettings
 * with the user agent, the Flash plugin and extra Chromium switches, and calls Cef.Initialize.
 * Cookie storage and the two client cookies are set only after initialization, because they go
 * through the started runtime's global cookie manager. Init must run before any browser is
 * created, and DirSet needs username to be set first.
 */
using CefSharp;
using CefSharp.WinForms;
using FunClass;
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace GameBrowser
{
   internal class BCefSetting
    {
        /// <summary>
        /// Base folder for all per-user data, under the application directory; each user gets a
        /// subfolder named after username.
        /// </summary>
        public static string RootDir = AppDomain.CurrentDomain.BaseDirectory + "FunBox\\UserSet\\";//存放用户数据目录
        public static string cachedir = null;
        public static string cookiedir = null;
        public static string username; //登录用户ID
        public static string userType; // 设置登录用户类型  uid / quick   默认是quick
        public static string user_Id; // 识别uid
        public static string RootParenthWnd; //主窗口句柄
        public static string password; //登录用户密码

        /// <summary>
        /// 新建用户缓存目录
        /// </summary>
        public static void DirSet()
        {
            // Example: username "abc" gives cachedir RootDir + "abc" and cookiedir RootDir +
            // "abc\cookie\".
            cachedir = RootDir + username; //2-N
            cookiedir = cachedir + "\\cookie\\";
            if (System.IO.Directory.Exists(cachedir))
            {
                // The existing folder is deleted with all its contents, so cache and stored
                // cookies from an earlier session are not reused.
                System.IO.Directory.Delete(cachedir, true);
            }
            System.IO.Directory.CreateDirectory(cachedir);
            System.IO.Directory.CreateDirectory(cookiedir);
        }

        /// <summary>
        /// 主程序初始化 
        /// </summary>
        /// <returns></returns>
        public static bool Init(string[] args)
        {
            //程序退出时注销CefSharp
            Application.ApplicationExit += (sender, e) => Cef.Shutdown();

            // args must hold at least seven entries in this fixed order; a shorter array throws
            // IndexOutOfRangeException before Cef is started.
            username = args[0];
            password = args[1];
            RootParenthWnd = args[2];
            GameBrowser.MainProcessId = args[3];
            GameBrowser.Skeyname = args[4];
            GameBrowser.AuthCodename = args[5];
            user_Id = args[6];

            //# 内部识别标识 ,游戏助手src 中的 UID 以#开头，web中的UID不以#开头
            if (user_Id.IndexOf("#") == 0)
            {
                // A leading '#' selects the uid type, so "#abc" becomes type uid with id "abc",
                // while "abc" stays quick.
                userType = "uid";
            }
            else
            {
                userType = "quick";
            }
            // Replace strips every '#' in the id, not only the leading one.
            user_Id = user_Id.Replace("#", "");

            // The folders must exist before the cookie store is pointed at cookiedir below.
            DirSet();

            //初始化UA
            FunClass.WindowsApi.ChangeUserAgent();
            CefSettings settings = new CefSettings()
            {
                UserAgent = FunClass.PublicData.GetUserAgent(), //這個在登入時一定要先設置好
                RemoteDebuggingPort = 0,  // 0: no remote debugging port
                Locale = "zh-TW",
            };

            Cef.EnableHighDPISupport();  //使添加文字放大
            // The Flash version is read from this DLL's file version info, so a missing file makes
            // GetVersionInfo throw FileNotFoundException.
            var path = System.AppDomain.CurrentDomain.BaseDirectory + @"\plugins\pepflashplayer.dll";
            settings.CefCommandLineArgs["ppapi-flash-path"] = path;  //设置flash 路径
            // A product version written with commas such as 32,0,0,101 becomes 32.0.0.101.
            settings.CefCommandLineArgs["ppapi-flash-version"] = GetVersionInfo(path).Replace(",", ".");    //设置flash版本

            // 关闭前点 Vsync, 减低GPU 功能
            settings.CefCommandLineArgs.Add("disable-gpu-vsync", "1");
            settings.CefCommandLineArgs.Add("renderer-process-limit", "16");
            settings.CefCommandLineArgs.Add("disable-application-cache", "1");

            // Settings and command-line switches are read here; Cef.Initialize can succeed only
            // once per process.
            Cef.Initialize(settings);

            Cef.GetGlobalCookieManager().SetSupportedSchemes("chrome-devtools", "http", "https");
            // The second argument also persists session cookies to cookiedir.
            Cef.GetGlobalCookieManager().SetStoragePath(cookiedir, true);

            // Wait blocks until the cookie is stored, so both cookies are in place before Init
            // returns.
            Cef.GetGlobalCookieManager().SetCookieAsync("https://.pellarel.com", new CefSharp.Cookie()
            {
                Creation = DateTime.Now,
                Domain = ".pellarel.com",
                Name = "clienttype",
                Value = "1",
                HttpOnly = false,
                Path = "/",
                Expires = new DateTime(2100, 1, 1)
            }).Wait();

            Cef.GetGlobalCookieManager().SetCookieAsync("https://.pellarel.com", new CefSharp.Cookie()
            {
                Creation = DateTime.Now,
                Domain = ".pellarel.com",
                Name = "clienttypeversion",
                Value = "10",
                HttpOnly = false,
                Path = "/",
                Expires = new DateTime(2100, 1, 1)
            }).Wait(); // 本地版本号

            // Init returns true on every path that reaches the end; failures surface as exceptions
            // instead.
            return true;
        }
        /// <summary>
        /// 获取Flash版本：
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetVersionInfo(string filePath)
        {
            // Returns the ProductVersion text from the file's version resource.
            return FileVersionInfo.GetVersionInfo(filePath).ProductVersion;
        }
       
    }
}
