using CefSharp;
using CefSharp.WinForms;
using FunClass;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace ObraRo
{
    internal class AutoLogin
    {
        public string box_Key = "YOUR_BOX_KEY";

        private string _time;

        private static Dictionary<string, string> LoginSign;

        private string otp;

        private string signmsg;

        public static int isAutoSuccess;

        public static string AutologinCookie;

        public static Dictionary<string, string> m_AppLoginSign
        {
            get
            {
                Dictionary<string, string> loginSign;
                if ((loginSign = AutoLogin.LoginSign) == null)
                {
                    loginSign = (AutoLogin.LoginSign = new Dictionary<string, string>());
                }
                return loginSign;
            }
        }

        public void start()
        {
        }

        public void Tdstart()
        {
            AutoLogin.isAutoSuccess = 0;
            Thread thread = new Thread(new ThreadStart(this.AutoLoginDo));
            thread.Start();
        }

        public void AutoLoginDo()
        {
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse wr = null;
            string clientKey = this.GetClientKey();
            Console.WriteLine(" Key " + clientKey);
            Console.WriteLine(" time " + this._time);
            Console.WriteLine(" username " + CheckAutoLogin.userName);
            string requestUriString = "https://login.pellarel.com/widget/login/main&do=login";
            CookieContainer cookieContainer = new CookieContainer();
            try
            {
                string s = string.Concat(new string[]
                {
                    "time=",
                    this._time,
                    "&code=",
                    clientKey,
                    "&username=",
                    HttpUtility.UrlEncode(CheckAutoLogin.userName),
                    "&password=",
                    HttpUtility.UrlEncode(CheckAutoLogin.passWord),
                    "&login_type=",
                    CheckAutoLogin.userType
                });
                httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUriString);
                httpWebRequest.UserAgent = PublicData.GetUesrAgent();
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                if (cookieContainer != null)
                {
                    httpWebRequest.CookieContainer = cookieContainer;
                }
                else
                {
                    httpWebRequest.CookieContainer = new CookieContainer();
                    cookieContainer = httpWebRequest.CookieContainer;
                }
                httpWebRequest.KeepAlive = true;
                byte[] bytes = Encoding.UTF8.GetBytes(s);
                httpWebRequest.ContentLength = (long)bytes.Length;
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                wr = (HttpWebResponse)httpWebRequest.GetResponse();
                string resultstring;
                using (StreamReader streamReader = new StreamReader(wr.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    resultstring = streamReader.ReadToEnd();
                }
                httpWebRequest.Abort();
                wr.Close();
                this.GetString(resultstring);
                if (this.otp == null || this.signmsg == null)
                {
                    AutoLogin.isAutoSuccess = 2;
                }
                else
                {
                    this.next();
                }
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(MethodBase.GetCurrentMethod().ToString() + " " + ex.ToString());
                }
                AutoLogin.isAutoSuccess = 2;
            }
        }

        public void GetString(string aa)
        {
            string[] parts = aa.Split(new char[]
            {
                '>'
            });
            for (int i = 0; i <= parts.Count<string>() - 1; i++)
            {
                if (parts[i].IndexOf("otp") > 0)
                {
                    string[] otpTokens = parts[i].Split(new char[]
                    {
                        ' '
                    });
                    for (int j = 0; j <= otpTokens.Count<string>() - 1; j++)
                    {
                        if (otpTokens[j].IndexOf("value") >= 0)
                        {
                            this.otp = otpTokens[j].Replace("value=", "");
                            this.otp = this.otp.Replace("'", "");
                        }
                    }
                }
                if (parts[i].IndexOf("signmsg") > 0)
                {
                    string[] signTokens = parts[i].Split(new char[]
                    {
                        ' '
                    });
                    for (int k = 0; k <= signTokens.Count<string>() - 1; k++)
                    {
                        if (signTokens[k].IndexOf("value") >= 0)
                        {
                            this.signmsg = signTokens[k].Replace("value=", "");
                            this.signmsg = this.signmsg.Replace("'", "");
                        }
                    }
                }
            }
        }

        public void next()
        {
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse wr = null;
            string requestUriString = "https://passport.pellarel.com/index.php?method=login";
            CookieContainer cookieContainer = new CookieContainer();
            try
            {
                string s = "otp=" + HttpUtility.UrlEncode(this.otp) + "&signmsg=" + HttpUtility.UrlEncode(this.signmsg);
                httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUriString);
                httpWebRequest.UserAgent = PublicData.GetUesrAgent();
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                if (cookieContainer != null)
                {
                    httpWebRequest.CookieContainer = cookieContainer;
                }
                else
                {
                    httpWebRequest.CookieContainer = new CookieContainer();
                    cookieContainer = httpWebRequest.CookieContainer;
                }
                httpWebRequest.KeepAlive = true;
                byte[] bytes = Encoding.UTF8.GetBytes(s);
                httpWebRequest.ContentLength = (long)bytes.Length;
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                wr = (HttpWebResponse)httpWebRequest.GetResponse();
                string resultstring;
                using (StreamReader streamReader = new StreamReader(wr.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    resultstring = streamReader.ReadToEnd();
                }
                httpWebRequest.Abort();
                wr.Close();
                wr.Cookies = httpWebRequest.CookieContainer.GetCookies(httpWebRequest.RequestUri);
                AutoLogin.AutologinCookie = httpWebRequest.CookieContainer.GetCookieHeader(httpWebRequest.RequestUri);
                httpWebRequest.Abort();
                wr.Close();
                char separator = ';';
                string[] cookiePairs = AutoLogin.AutologinCookie.Split(new char[]
                {
                    separator
                });
                for (int i = 0; i <= cookiePairs.Count<string>() - 1; i++)
                {
                    separator = '=';
                    string[] pair = cookiePairs[i].Split(new char[]
                    {
                        separator
                    }, 2);
                    WindowsApi.InternetSetCookie("http://pellarel.com", pair[0], pair[1] + ";path=/;expries=Thu,01-Jan-2020 00:00:01 GMT");
                }
                AutoLogin.isAutoSuccess = 1;
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(MethodBase.GetCurrentMethod().ToString() + " " + ex.ToString());
                }
                AutoLogin.isAutoSuccess = 2;
            }
        }

        private string GetClientKey()
        {
            TimeSpan timeSpan = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1));
            int num = (int)timeSpan.TotalSeconds;
            this._time = num.ToString();
            AutoLogin.m_AppLoginSign["username"] = CheckAutoLogin.userName;
            AutoLogin.m_AppLoginSign["password"] = CheckAutoLogin.passWord;
            AutoLogin.m_AppLoginSign["code"] = this.box_Key;
            AutoLogin.m_AppLoginSign["time"] = this._time;
            return this.M_Encryption(AutoLogin.LoginSign, this.box_Key);
        }

        private string M_Encryption(Dictionary<string, string> dic, string key)
        {
            string s = PublicData.String_Generate(dic);
            byte[] hashCode = PublicData.getHashSha256(s);
            string text = PublicData.Base64(hashCode);
            string s2 = text + key;
            return PublicData.Md5(s2);
        }

        public string GetLoginUrl()
        {
            string text = null;
            string a;
            if ((a = CheckAutoLogin.userType) != null)
            {
                if (!(a == "facebook"))
                {
                    if (!(a == "yahoo"))
                    {
                        if (!(a == "google"))
                        {
                            if (!(a == "gamebase"))
                            {
                                if (a == "gamer")
                                {
                                    text = "http://www.pellarel.com/service/oauth/gamer.php";
                                }
                            }
                            else
                            {
                                text = "http://www.pellarel.com/service/cooper/gamebase.php";
                            }
                        }
                        else
                        {
                            text = "http://www.pellarel.com/service/openid/google.php";
                        }
                    }
                    else
                    {
                        text = "http://www.pellarel.com/service/openid/yahoo.php";
                    }
                }
                else
                {
                    text = "http://www.pellarel.com/service/openid/facebook.php";
                }
            }
            return text;
        }
    }

    internal class CheckAutoLogin
    {
        public static string userName;

        public static string passWord;

        public static string userType;

        public static string isAuto;

        public static bool isAutoLogin;

        private Thread thisThread;

        public void start()
        {
            this.thisThread = new Thread(new ThreadStart(this.StartHandle));
            this.thisThread.Start();
        }

        private void StartHandle()
        {
            CheckAutoLogin.isAutoLogin = this.GetLoginData();
            Login.LoginDataCheckComplete();
        }

        private bool GetLoginData()
        {
            string fileLines = this.GetFileLines(Login.FileFullPath);
            if (fileLines == null)
            {
                return false;
            }
            if (!File.Exists(Login.FileFullPath))
            {
                return false;
            }
            if (fileLines != null && fileLines.Length > 1)
            {
                string[] tokens = fileLines.Split(new char[]
                {
                    ' '
                });
                for (int i = 0; i < tokens.Length; i++)
                {
                    string text = tokens[i];
                    if (text.IndexOf("username") >= 0)
                    {
                        string[] userPair = text.Split(new char[]
                        {
                            '='
                        }, 2);
                        CheckAutoLogin.userName = userPair[1];
                    }
                    if (text.IndexOf("password") >= 0)
                    {
                        string[] passPair = text.Split(new char[]
                        {
                            '='
                        }, 2);
                        CheckAutoLogin.passWord = passPair[1];
                    }
                    if (text.IndexOf("usertype") >= 0)
                    {
                        string[] typePair = text.Split(new char[]
                        {
                            '='
                        }, 2);
                        CheckAutoLogin.userType = typePair[1];
                    }
                    if (text.IndexOf("auto") >= 0)
                    {
                        string[] autoPair = text.Split(new char[]
                        {
                            '='
                        }, 2);
                        CheckAutoLogin.isAuto = autoPair[1];
                    }
                }
            }
            return CheckAutoLogin.userName != null && CheckAutoLogin.passWord != null && CheckAutoLogin.userType != null && CheckAutoLogin.isAuto != null && CheckAutoLogin.isAuto == "1" && CheckAutoLogin.userType == "quick";
        }

        public string GetFileLines(string filename)
        {
            if (!File.Exists(filename))
            {
                return null;
            }
            string line = null;
            StreamReader streamReader = null;
            try
            {
                streamReader = new StreamReader(filename);
                line = streamReader.ReadLine();
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(MethodBase.GetCurrentMethod().ToString() + " " + ex.ToString());
                }
            }
            if (streamReader != null)
            {
                streamReader.Close();
            }
            return this.GetDeCode(line);
        }

        private string GetDeCode(string str)
        {
            string result = null;
            if (str == null)
            {
                return result;
            }
            try
            {
                result = FunEncode.desDecrypt(str);
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(MethodBase.GetCurrentMethod().ToString() + " " + ex.ToString());
                }
            }
            return result;
        }

        public static void SaveLoginData(string thisdata)
        {
            try
            {
                string s = FunEncode.EnCdoe(thisdata);
                FileStream fileStream = new FileStream(Login.FileFullPath, FileMode.Create);
                StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.UTF8);
                streamWriter.Write(s);
                streamWriter.Close();
                fileStream.Close();
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(MethodBase.GetCurrentMethod().ToString() + " " + ex.ToString());
                }
            }
        }

        public static void GetSaveData(string user, string pass, string type, string auto)
        {
            string thisdata = string.Concat(new string[]
            {
                "username=",
                user,
                " password=",
                pass,
                " usertype=",
                type,
                " auto=",
                auto
            });
            CheckAutoLogin.SaveLoginData(thisdata.Trim());
        }
    }

    internal class CheckUpdate
    {
        // With this system's separator: the folder is passed to update.exe on its command line.
        private string DownloadDIR = Path.Combine(PublicData.srcPath, "Download") + Path.DirectorySeparatorChar;

        public string AutoPatchEXEPatch = AppDomain.CurrentDomain.BaseDirectory + "update.exe";

        private static string MyVersion;

        private Thread thisThread;

        public static bool DownloadComplete;

        public static string _ErrorMessage;

        public void Start()
        {
            if (!Directory.Exists(this.DownloadDIR))
            {
                Directory.CreateDirectory(this.DownloadDIR);
            }
            this.thisThread = new Thread(new ThreadStart(this.StartThread));
            this.thisThread.Start();
        }

        private void StartThread()
        {
            UpdatePatch updatePatch = new UpdatePatch();
            updatePatch.onCallBack += new UpdatePatch.UpdatePatchEventEventHandler(this.cp_onCallBack);
            updatePatch.Start();
        }

        private void cp_onCallBack(object sender, UpdatePatchEvent e)
        {
            CheckUpdate.MyVersion = e.CVer.ToString();
            if (e.ErrorMessage != null)
            {
                if (Login.thisForm.InvokeRequired)
                {
                    Login.thisForm.BeginInvoke((MethodInvoker)delegate
                    {
                        MessageBox.Show(e.ErrorMessage);
                        Login.AutoLoginStart(CheckUpdate.MyVersion);
                    });
                }
                return;
            }
            if (e.isUpdate)
            {
                if (Login.thisForm.InvokeRequired)
                {
                    Login.thisForm.BeginInvoke((MethodInvoker)delegate
                    {
                        Login.progressBar.Visible = true;
                        ((WebBrowser)Login.IBrowser).Url = new Uri(Path.Combine(PublicData.ResourcesPath, "html\\download.html"));
                    });
                }
                this.DownloadStart();
                return;
            }
            if (Login.thisForm.InvokeRequired)
            {
                Login.thisForm.BeginInvoke((MethodInvoker)delegate
                {
                    Login.AutoLoginStart(CheckUpdate.MyVersion);
                });
            }
        }

        private void StartPatch()
        {
            if (Login.thisForm.InvokeRequired)
            {
                Login.thisForm.BeginInvoke((MethodInvoker)delegate
                {
                    this.UpdataProcess();
                });
            }
        }

        public void DownloadStart()
        {
            foreach (double num in UpdatePatch.DownloadList.Keys)
            {
                string text = null;
                text = this.GetFileName(UpdatePatch.DownloadList[num]);
                if (text != null)
                {
                    if (!this.Download_(text, UpdatePatch.DownloadList[num], num))
                    {
                        CheckUpdate.DownloadComplete = false;
                        break;
                    }
                    CheckUpdate.DownloadComplete = true;
                }
                else
                {
                    CheckUpdate._ErrorMessage = UpdatePatch.DownloadList[num] + " 更新文件錯誤！";
                    CheckUpdate.DownloadComplete = false;
                    break;
                }
            }
            if (CheckUpdate.DownloadComplete && CheckUpdate._ErrorMessage == null)
            {
                this.StartPatch();
                return;
            }
            if (Login.thisForm.InvokeRequired)
            {
                Login.thisForm.BeginInvoke((MethodInvoker)delegate
                {
                    MessageBox.Show(CheckUpdate._ErrorMessage);
                    Login.AutoLoginStart(CheckUpdate.MyVersion);
                });
            }
        }

        public string GetFileName(string URL)
        {
            var pos = URL.LastIndexOf("/");
            var FileName = URL.Substring(pos + 1, URL.Length - (pos + 1));
            var DotExtension = FileName.Substring(FileName.LastIndexOf(".") + 1);
            if (FileName.IndexOf(".") > 0 && DotExtension == "zip")
            {
                return FileName;
            }
            return null;
        }

        public bool Download_(string DownloadFilename, string URL, double ver)
        {
            string text = DownloadFilename.Substring(0, DownloadFilename.Length - 4);
            text = this.DownloadDIR + text + ".tmp";
            if (File.Exists(text))
            {
                try
                {
                    File.Delete(text);
                }
                catch
                {
                }
            }
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
            httpWebRequest.Proxy = null;
            httpWebRequest.AllowAutoRedirect = false;
            try
            {
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                long contentLength = httpWebResponse.ContentLength;
                Login.ProgsetMax((int)contentLength);
                FileStream fileStream = new FileStream(text, FileMode.Create);
                Stream responseStream;
                using (responseStream = httpWebResponse.GetResponseStream())
                {
                    byte[] buffer = new byte[512];
                    int bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                    int totalRead = 0;
                    while (bytesRead > 0)
                    {
                        totalRead = bytesRead + totalRead;

                        Application.DoEvents();
                        fileStream.Write(buffer, 0, bytesRead);
                        Login.UpdatePro(totalRead);

                        bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                        Application.DoEvents();
                    }
                }
                responseStream.Close();
                fileStream.Close();
                return this.MoveFileTozip(text, DownloadFilename, ver);
            }
            catch
            {
                CheckUpdate._ErrorMessage = URL + " 無法下載更新！";
                return false;
            }
        }

        private bool MoveFileTozip(string src, string dis,double ver)
        {
            string WinRARFilename = this.DownloadDIR + ver.ToString() + "_" + dis;
            try
            {
                if (File.Exists(src))
                {
                    if (File.Exists(WinRARFilename))
                    {
                        File.Delete(WinRARFilename);
                    }
                    File.Move(src, WinRARFilename);
                    File.Delete(src);
                }
                return true;
            }
            catch
            {
                CheckUpdate._ErrorMessage = src + " 移動文件失敗！ ";
                return false;
            }
        }

        public void UpdataProcess()
        {
            // The launcher's own file, which update.exe starts again (under Mono, MainModule is the runtime).
            string fileName = Application.ExecutablePath;
            DialogResult dialogResult = MessageBox.Show("已下載新版本，現在啟動更新！", PublicData.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            if (dialogResult == DialogResult.OK)
            {
                try
                {
                    Process currentProcess = Process.GetCurrentProcess();
                    // Each path is quoted, so a folder with spaces stays one argument; a trailing
                    // backslash is doubled, or it would escape the closing quote.
                    Func<string, string> quote = path => "\"" + (path.EndsWith("\\") ? path + "\\" : path) + "\"";
                    string arguments = currentProcess.Id.ToString() + " " + quote(this.DownloadDIR) + " " + quote(fileName) + " " + quote(PublicData.VersionDoc);
                    Process.Start(new ProcessStartInfo(this.AutoPatchEXEPatch)
                    {
                        Arguments = arguments
                    });
                }
                catch
                {
                }
                Login.DirectCloseForm(0, null);
            }
        }
    }
}
