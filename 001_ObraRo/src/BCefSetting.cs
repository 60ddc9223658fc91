/*
 * Prepares the embedded Chromium runtime at startup. It first removes a patchlibrary folder and
 * acts on marker files left by a previous run, deleting either the cookie files or the whole cache
 * directory. It then makes sure the data, cache and cookie directories exist, builds CefSettings
 * and initializes Cef. After Cef.Initialize, the global cookie manager is pointed at the cookie
 * directory, a clienttype cookie is written and waited on, and two cookies are deleted. The
 * handler registered first shuts Cef down when the WinForms application exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using CefSharp;

namespace ObraRo
{
    class BCefSetting
    {
        public static bool Init()
        {
            // Hooked before anything else, so Cef.Shutdown runs at application exit.
            System.Windows.Forms.Application.ApplicationExit += (sender, e) => Cef.Shutdown();
            // Failures in this cleanup are swallowed so startup goes on. If a delete throws before
            // its marker is removed, the marker stays and the deletion is tried again at the next
            // start.
            try
            {
                if (Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "patchlibrary\\"))
                {
                    Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + "patchlibrary\\", true);
                }

                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "deletecookie"))
                {
                    // The file names are appended directly to MainCookie, so that path is expected
                    // to end with a separator.
                    File.Delete(FunClass.PublicData.MainCookie + "Cookies");
                    File.Delete(FunClass.PublicData.MainCookie + "Cookies-journal");
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "deletecookie");
                }
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "deletecache"))
                {
                    // The cache directory is removed here, before Cef opens it; CleanCanche writes
                    // the marker, and the directory is recreated below.
                    Directory.Delete(FunClass.PublicData.CacheDir, true);
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "deletecache");
                }
            }
            catch
            {

            }

            // These directories are created after the cleanup, so a just-deleted cache directory
            // exists again before CachePath points at it.
            if (!Directory.Exists(FunClass.PublicData.SaveDataDir))
            {
                Directory.CreateDirectory(FunClass.PublicData.SaveDataDir);
            }
            if (!Directory.Exists(FunClass.PublicData.CacheDir))
            {
                Directory.CreateDirectory(FunClass.PublicData.CacheDir);
            }
    

            if (!Directory.Exists(FunClass.PublicData.MainCookie))
            {
                Directory.CreateDirectory(FunClass.PublicData.MainCookie);
            }


            Cef.EnableHighDPISupport();
            CefSettings settings = new CefSettings
            {
                CachePath = FunClass.PublicData.CacheDir,
                UserAgent = FunClass.PublicData.GetUserAgent(),
                RemoteDebuggingPort = 0,  // 0: no remote debugging port
                Locale = "zh-TW"
            };
            var flash_path = AppDomain.CurrentDomain.BaseDirectory + @"\plugins\pepflashplayer.dll";
            settings.CefCommandLineArgs["ppapi-flash-path"] = flash_path;
            // The plugin version is the DLL's ProductVersion with commas turned to dots, so
            // 1,2,3,4 becomes 1.2.3.4. This call is outside the try block, so a missing DLL throws
            // and Init does not finish.
            settings.CefCommandLineArgs["ppapi-flash-version"] = (GetVersionInfo(flash_path).Replace(",", "."));
            settings.CefCommandLineArgs.Add("disable-gpu-vsync", "1");
            settings.CefCommandLineArgs.Add("renderer-process-limit", "16");



            Cef.Initialize(settings);
            Cef.GetGlobalCookieManager().SetSupportedSchemes("chrome-devtools", "http", "https");
            // The cookie manager is used only after Cef.Initialize. The second argument keeps
            // session cookies on disk as well.
            Cef.GetGlobalCookieManager().SetStoragePath(FunClass.PublicData.MainCookie, true);
            var clientTypeSet = Cef.GetGlobalCookieManager().SetCookieAsync("http://.portal.example", new Cookie(){ Creation = DateTime.Now, Domain = ".portal.example", Name = "clienttype", Value = "1", HttpOnly = false, Path = "/", Expires = new DateTime(2100, 1, 1) });
            // Blocks until the clienttype cookie is stored; the two deletions after it are not
            // awaited.
            clientTypeSet.Wait();
            Cef.GetGlobalCookieManager().DeleteCookiesAsync("http://.pellarel.example", "skey");
            Cef.GetGlobalCookieManager().DeleteCookiesAsync("http://.pellarel.example", "authcode");
            return true;
        }
        public static string GetVersionInfo(string filePath)
        {
            var vInfo = FileVersionInfo.GetVersionInfo(filePath);
            return vInfo.ProductVersion;
        }
    }
}
