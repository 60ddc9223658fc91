using FunClass;
using System;
using System.IO;
using System.Security.Permissions;
using ObraRo;
using System.Windows.Forms;
using System.Linq;
using CefSharp;
using CefSharp.WinForms;

namespace ObraRo
{
    class StartPage
    {
        /// <summary>
        /// Pending start URL shared by the readers and isOpenNewTab; null or empty means there is
        /// nothing to open.
        /// </summary>
        public static string RunIndex;

        /// <summary>
        /// 窗口unity報跳轉跳串監聽，在tab頁開啟新窗口
        /// </summary>
        /// <returns></returns>
        public static bool ShowWindows()
        {

            string link = null;
            if (File.Exists(PublicData.GetWebhttp))
            {
                StreamReader reader = new StreamReader(PublicData.GetWebhttp);
                while (!reader.EndOfStream)
                {
                    // Lines are joined with no separator. For an empty file link stays null when
                    // it is passed to desDecrypt.
                    link += reader.ReadLine();
                }
                reader.Close();
                link = FunEncode.desDecrypt(link);
                link = link.Replace("funbox://", "");
                // The file is deleted once read, so a link is acted on only once.
                File.Delete(PublicData.GetWebhttp);
                if (link != null && link.Length > 0)
                {
                    RunIndex = link;
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// 窗口unity報跳轉跳串監聽，在tab頁開啟新窗口
        /// </summary>
        /// <returns></returns>
        public static void isOpenNewTab()
        {
            // If the ini file yields a game, SettingDownloadName overwrites any RunIndex that
            // ShowWindows stored.
            SettingDownloadName();
            if (RunIndex != null && RunIndex.Length > 0)
            {
                isOpenPage(RunIndex);
            } 
            // Cleared even when nothing was opened, so a later call does not reopen the same link.
            RunIndex = null;

        }

        /// <summary>
        /// 跳轉游戲報了Unity類型連接 通訊是IniFilePatch變動
        /// </summary>
        /// <returns></returns>
        public static bool SettingDownloadName()
        {
            string content = null;
            if (File.Exists(PublicData.IniFilePath))
            {
                StreamReader reader = new StreamReader(PublicData.IniFilePath);
                while (!reader.EndOfStream)
                {
                    // Lines are joined with ';' so the split below recovers them, and only the
                    // first line starting with "GameCode=" is kept.
                    content += reader.ReadLine() + ";";
                }
                reader.Close();
                string gameCode = null;
                string GameType = null;
                string GameServerName = null;


                if (content != null && content.Length > 0)
                {
                    string[] lines = content.Split(';');
                    foreach (string line in lines)
                    {
                        if (line.IndexOf("GameCode=") == 0)
                        {
                            gameCode = line;
                            break;
                        }
                    }

                }
                // After ".exe" is removed, with three or more underscore-separated parts the last
                // is the server and the one before it is the type. For example,
                // "GameCode=abc_rpg_s1.exe" gives type "rpg" and server "s1", while
                // "GameCode=abc_rpg" gives only type "rpg".
                if (gameCode != null && gameCode.IndexOf("_") >= 0)
                {
                    gameCode = gameCode.Replace(".exe", "");
                    string[] parts = gameCode.Split('_');
                    if (parts.Length >= 3)
                    {
                        GameServerName = parts[parts.Length - 1];
                        GameType = parts[parts.Length - 2];
                    }
                    else
                    {
                        GameType = parts[parts.Length - 1];
                    }
                }
                // A server name leads to the launcher URL and a type alone to the server-list URL.
                // Once the ini file exists, all three branches delete it.
                if (GameServerName != null && GameType != null)
                {
                    RunIndex = FunClass.PublicData.GetInGameUrl + GameType + "?action=Launcher&sid=" + GameServerName;
                    File.Delete(PublicData.IniFilePath);
                    return true;
                }
                else if (GameType != null)
                {
                    RunIndex = FunClass.PublicData.GetServerListUrl + GameType;
                    File.Delete(PublicData.IniFilePath);
                    return true;
                }
                else
                {
                    File.Delete(PublicData.IniFilePath);
                }
            }
            return false;
        }

        /// <summary>
        /// 谷歌游戏消息转发
        /// </summary>
        /// <returns></returns>
        public static void MessageToCreateNewTab()
        {
            string link = null;
            if (File.Exists(PublicData.GetWebhttp))
            {
                StreamReader reader = new StreamReader(PublicData.GetWebhttp);
                while (!reader.EndOfStream)
                {
                    link += reader.ReadLine();
                }
                reader.Close();
                link = FunEncode.desDecrypt(link);
                link = link.Replace("funbox://", "");
                File.Delete(PublicData.GetWebhttp);
            }
            // A minimized main window comes back maximized before the link opens. When the app is
            // not running, the link file is still read and deleted.
            if (BoxForm.isRuning)
            {
                if (BoxForm.MainForm.WindowState == FormWindowState.Minimized)
                {
                    BoxForm.MainForm.WindowState = FormWindowState.Maximized;
                }

                if (link != null && link.Length > 0)
                {

                    isOpenPage(link);
                }
            }

        }


        ///<summary>
        ///开启游戏窗口任务专用进程
        /// </summary>
        private static void isOpenPage(string URL)
        {
            // Type 5 opens the page in the helper process's tab; both callers run on the UI thread.
            int winType = BoxLifespanHandler.IsOpenWindowsType(URL);
            // Type 5 tab creation is queued through BeginInvoke and runs after the current UI
            // message; other types build the browser and tab immediately.
            if (winType == 5)
            {
                    BoxForm.MainForm.BeginInvoke(new MethodInvoker(() =>
                    {
                        ApplicationHost host = FunBrowserHost.GetAppBrowser(URL);
                        FunPanelControls.xCreateNewTabPanel(URL, null, host);
                    }));
            }
            else
            {
                BoxBrowser boxBrowser = new BoxBrowser();
                ChromiumWebBrowser browser = boxBrowser.GetBrowser(URL, BoxForm.MainForm);
                FunPanelControls.xCreateNewTabPanel(URL, browser, null);
            }

        }
    }
}
