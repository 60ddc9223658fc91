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
        public static string RunIndex;

        /// <summary>
        /// 窗口unity報跳轉跳串監聽，在tab頁開啟新窗口
        /// </summary>
        /// <returns></returns>
        public static bool ShowWindows()
        {

            string slinks = null;
            if (File.Exists(PublicData.GetWebhttp))
            {
                StreamReader _SReader = new StreamReader(PublicData.GetWebhttp);
                while (!_SReader.EndOfStream)
                {
                    // Lines are joined with no separator. For an empty file slinks stays null when
                    // it is passed to desDecrypt.
                    slinks += _SReader.ReadLine();
                }
                _SReader.Close();
                slinks = FunEncode.desDecrypt(slinks);
                slinks = slinks.Replace("funbox://", "");
                File.Delete(PublicData.GetWebhttp);
                if (slinks != null && slinks.Length > 0)
                {
                    RunIndex = slinks;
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
            SettingDownloadName();
            if (RunIndex != null && RunIndex.Length > 0)
            {
                isOpenPage(RunIndex);
            } 
            RunIndex = null;

        }

        /// <summary>
        /// 跳轉游戲報了Unity類型連接 通訊是IniFilePatch變動
        /// </summary>
        /// <returns></returns>
        public static bool SettingDownloadName()
        {
            string cnt = null;
            if (File.Exists(PublicData.IniFilePatch))
            {
                StreamReader _SReader = new StreamReader(PublicData.IniFilePatch);
                while (!_SReader.EndOfStream)
                {
                    // A ';' is added after each line so the Split below keeps the lines apart.
                    cnt += _SReader.ReadLine() + ";";
                }
                _SReader.Close();
                string Gamename = null;
                string GameType = null;
                string GameServerName = null;


                if (cnt != null && cnt.Length > 0)
                {
                    string[] strArr = cnt.Split(';');
                    foreach (string str in strArr)
                    {
                        if (str.IndexOf("GameCode=") == 0)
                        {
                            Gamename = str;
                            break;
                        }
                    }

                }
                if (Gamename != null && Gamename.IndexOf("_") >= 0)
                {
                    Gamename = Gamename.Replace(".exe", "");
                    string[] str = Gamename.Split('_');
                    if (str.Count() >= 3)
                    {
                        GameServerName = str[str.Count() - 1];
                        GameType = str[str.Count() - 2];
                    }
                    else
                    {
                        // With exactly two parts, only the type is set, so a server-list URL is
                        // built.
                        GameType = str[str.Count() - 1];
                    }
                }
                if (GameServerName != null && GameType != null)
                {
                    RunIndex = FunClass.PublicData.GetInGameUrl + GameType + "?action=Launcher&sid=" + GameServerName;
                    File.Delete(PublicData.IniFilePatch);
                    return true;
                }
                else if (GameType != null)
                {
                    RunIndex = FunClass.PublicData.GetServerListUrl + GameType;
                    File.Delete(PublicData.IniFilePatch);
                    return true;
                }
                else
                {
                    // The file is deleted on every path, so a bad hand-off is not read again.
                    File.Delete(PublicData.IniFilePatch);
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
            string slinks = null;
            if (File.Exists(PublicData.GetWebhttp))
            {
                StreamReader _SReader = new StreamReader(PublicData.GetWebhttp);
                while (!_SReader.EndOfStream)
                {
                    slinks += _SReader.ReadLine();
                }
                _SReader.Close();
                slinks = FunEncode.desDecrypt(slinks);
                slinks = slinks.Replace("funbox://", "");
                File.Delete(PublicData.GetWebhttp);
            }
            // Links are only opened while the main form is running, but the file has already been
            // deleted above even when they are not.
            if (BoxForm.isRuning)
            {
                if (BoxForm.MainForm.WindowState == FormWindowState.Minimized)
                {
                    BoxForm.MainForm.WindowState = FormWindowState.Maximized;
                }

                if (slinks != null && slinks.Length > 0)
                {

                    isOpenPage(slinks);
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
                BoxBrowser xBrowser = new BoxBrowser();
                ChromiumWebBrowser xCBrowser = xBrowser.GetBrowser(URL.ToString(), BoxForm.MainForm);
                FunPanelControls.xCreateNewTabPanel(URL.ToString(), xCBrowser, null);
            }

        }
    }
}
