/*
 * Signs in with saved account details, checks for launcher updates first, and keeps the details
 * between runs. CheckAutoLogin reads an encoded settings line on a worker thread and fills its
 * static fields. AutoLogin uses those fields to post a signed form, pull otp and signmsg from the
 * returned page and post them to a second address. It then copies the cookies that reply set and
 * reports the outcome through the static isAutoSuccess flag. CheckUpdate asks UpdatePatch for new
 * versions on its own thread and downloads each zip into a Download folder, showing progress on
 * the login form. It then starts update.exe and closes the form, or hands over to
 * Login.AutoLoginStart on an error or when nothing is new.
 */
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
    /// <summary>
    /// Runs the two-step sign-in on a background thread; the result is left only in the static
    /// isAutoSuccess and AutologinCookie fields, and nothing is returned or raised.
    /// </summary>
    internal class AutoLogin
    {
        /// <summary>
        /// Used twice in the signature: as the "code" entry of the signed fields and as text
        /// appended before the final MD5 in M_Encryption.
        /// </summary>
        public string box_Key = "YOUR_BOX_KEY";

        /// <summary>
        /// Unix time in whole seconds, set by GetClientKey and posted as "time", so the posted
        /// value is the one that was signed.
        /// </summary>
        private string _time;

        /// <summary>
        /// Shared by every instance and thread through m_AppLoginSign; each GetClientKey call
        /// overwrites its four entries.
        /// </summary>
        private static Dictionary<string, string> LoginSign;

        /// <summary>
        /// Filled by GetString from the first reply and posted by next(); with signmsg it keeps a
        /// value from an earlier run on the same instance if a later page lacks it.
        /// </summary>
        private string otp;

        private string signmsg;

        /// <summary>
        /// 0 while a run is under way (set by Tdstart), 1 once next() has handed over the cookies,
        /// 2 on a failure in either step.
        /// </summary>
        public static int isAutoSuccess;

        /// <summary>
        /// Cookie header text for the second address, in the "a=1; b=2" form that
        /// CookieContainer.GetCookieHeader produces.
        /// </summary>
        public static string AutologinCookie;

        /// <summary>
        /// Creates the dictionary on first read; GetClientKey fills it through this property and
        /// then passes the backing field, which is non-null by then.
        /// </summary>
        public static Dictionary<string, string> m_AppLoginSign
        {
            get
            {
                return AutoLogin.LoginSign ?? (AutoLogin.LoginSign = new Dictionary<string, string>());
            }
        }

        public void start()
        {
        }

        /// <summary>
        /// Resets the flag before the thread starts, so a 1 or 2 left from an earlier run is not
        /// read as this run's result.
        /// </summary>
        public void Tdstart()
        {
            AutoLogin.isAutoSuccess = 0;
            // A new Thread is a foreground thread by default, so the process stays alive until the
            // login requests finish.
            Thread thread = new Thread(new ThreadStart(this.AutoLoginDo));
            thread.Start();
        }

        /// <summary>
        /// First step: posts time, signature, credentials and login type; if the reply yields both
        /// otp and signmsg it continues with next(), otherwise it marks failure.
        /// </summary>
        public void AutoLoginDo()
        {
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse wr = null;
            // Must run before the form is built: it sets _time, which the form then sends, so the
            // posted time matches the one inside the signature.
            string clientKey = this.GetClientKey();
            Console.WriteLine(" Key " + clientKey);
            Console.WriteLine(" time " + this._time);
            Console.WriteLine(" username " + CheckAutoLogin.userName);
            string requestUriString = "https://login.pellarel.com/widget/login/main&do=login";
            // A new container per request, so cookies from this reply are not sent with next()'s
            // post; only otp and signmsg carry across.
            CookieContainer cookieContainer = new CookieContainer();
            try
            {
                // User name and password are URL-encoded; time, signature and login type go in as
                // they are.
                string postData = string.Concat(new string[]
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
                httpWebRequest.UserAgent = PublicData.GetUserAgent();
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
                byte[] bytes = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = bytes.Length;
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
                // Either value missing ends the run as failure without a second request.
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
                    PublicData.LogString(MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
                // Network errors and error HTTP statuses (GetResponse throws WebException for
                // those) end here as failure; the exception text is logged only in debug mode.
                AutoLogin.isAutoSuccess = 2;
            }
        }

        /// <summary>
        /// Pulls the value attributes of the otp and signmsg fields by plain text splitting, not
        /// HTML parsing. Splitting on '&gt;' gives one piece per tag; a piece naming the field is
        /// split on spaces, and a token containing "value" loses "value=" and single quotes.
        /// Example: the piece &lt;input name='otp' value='a1b2' gives the token value='a1b2', which
        /// becomes a1b2. Double-quoted values keep their quotes, and the last matching token in a
        /// piece wins.
        /// </summary>
        public void GetString(string html)
        {
            string[] parts = html.Split(new char[]
            {
                '>'
            });
            for (int i = 0; i <= parts.Length - 1; i++)
            {
                // A match at index 0 of a piece is ignored; inside a tag the name follows '<' and
                // other attributes, so it is still found.
                if (parts[i].IndexOf("otp") > 0)
                {
                    string[] otpTokens = parts[i].Split(new char[]
                    {
                        ' '
                    });
                    for (int j = 0; j <= otpTokens.Length - 1; j++)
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
                    for (int k = 0; k <= signTokens.Length - 1; k++)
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

        /// <summary>
        /// Second step: posts otp and signmsg to the second address, then copies every cookie that
        /// reply set into WindowsApi.InternetSetCookie and marks success.
        /// </summary>
        public void next()
        {
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse wr = null;
            string requestUriString = "https://passport.pellarel.com/index.php?method=login";
            CookieContainer cookieContainer = new CookieContainer();
            try
            {
                string postData = "otp=" + HttpUtility.UrlEncode(this.otp) + "&signmsg=" + HttpUtility.UrlEncode(this.signmsg);
                httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUriString);
                httpWebRequest.UserAgent = PublicData.GetUserAgent();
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
                byte[] bytes = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = bytes.Length;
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
                // Reads from the request's container, which stored the reply's Set-Cookie headers
                // while it was received, so closing the response first loses nothing.
                wr.Cookies = httpWebRequest.CookieContainer.GetCookies(httpWebRequest.RequestUri);
                AutoLogin.AutologinCookie = httpWebRequest.CookieContainer.GetCookieHeader(httpWebRequest.RequestUri);
                httpWebRequest.Abort();
                wr.Close();
                char separator = ';';
                // Splitting "a=1; b=2" on ';' gives "a=1" and " b=2"; each is then split on its
                // first '=' only, so a value containing '=' stays whole.
                string[] cookiePairs = AutoLogin.AutologinCookie.Split(new char[]
                {
                    separator
                });
                for (int i = 0; i <= cookiePairs.Length - 1; i++)
                {
                    separator = '=';
                    // With no cookies the header is empty, its single piece has no '=', pair[1]
                    // throws and the catch below marks the run failed; the same happens for any
                    // piece without '='.
                    string[] pair = cookiePairs[i].Split(new char[]
                    {
                        separator
                    }, 2);
                    // Each cookie is written for the site root, with path=/ and a fixed expiry
                    // attribute appended to its value.
                    WindowsApi.InternetSetCookie("http://pellarel.com", pair[0], pair[1] + ";path=/;expries=Thu,01-Jan-2020 00:00:01 GMT");
                }
                // Reached only after every cookie was handed over without an exception.
                AutoLogin.isAutoSuccess = 1;
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
                AutoLogin.isAutoSuccess = 2;
            }
        }

        /// <summary>
        /// Builds the login signature: current Unix seconds, truncated by the int cast (1234.9
        /// becomes "1234"), go into _time, and user name, password, box_Key and time are put in the
        /// shared dictionary before hashing.
        /// </summary>
        private string GetClientKey()
        {
            TimeSpan timeSpan = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1));
            this._time = ((int)timeSpan.TotalSeconds).ToString();
            AutoLogin.m_AppLoginSign["username"] = CheckAutoLogin.userName;
            AutoLogin.m_AppLoginSign["password"] = CheckAutoLogin.passWord;
            AutoLogin.m_AppLoginSign["code"] = this.box_Key;
            AutoLogin.m_AppLoginSign["time"] = this._time;
            return this.M_Encryption(AutoLogin.LoginSign, this.box_Key);
        }

        /// <summary>
        /// Chain: dictionary to text by PublicData.String_Generate, SHA-256 of that text, Base64 of
        /// the hash, then MD5 of the Base64 text with the key appended. The result is the "code"
        /// posted in AutoLoginDo, and changing any step or its order changes every signature.
        /// </summary>
        private string M_Encryption(Dictionary<string, string> dic, string key)
        {
            string signText = PublicData.String_Generate(dic);
            byte[] hashCode = PublicData.getHashSha256(signText);
            string hashBase64 = PublicData.Base64(hashCode);
            return PublicData.Md5(hashBase64 + key);
        }

        /// <summary>
        /// Maps CheckAutoLogin.userType to a sign-in page for five known types, compared
        /// case-sensitively; a null or unknown type returns null, which callers must handle.
        /// </summary>
        public string GetLoginUrl()
        {
            string url = null;
            string userType;
            if ((userType = CheckAutoLogin.userType) != null)
            {
                if (!(userType == "facebook"))
                {
                    if (!(userType == "yahoo"))
                    {
                        if (!(userType == "google"))
                        {
                            if (!(userType == "gamebase"))
                            {
                                if (userType == "gamer")
                                {
                                    url = "http://www.pellarel.com/service/oauth/gamer.php";
                                }
                            }
                            else
                            {
                                url = "http://www.pellarel.com/service/cooper/gamebase.php";
                            }
                        }
                        else
                        {
                            url = "http://www.pellarel.com/service/openid/google.php";
                        }
                    }
                    else
                    {
                        url = "http://www.pellarel.com/service/openid/yahoo.php";
                    }
                }
                else
                {
                    url = "http://www.pellarel.com/service/openid/facebook.php";
                }
            }
            return url;
        }
    }

    /// <summary>
    /// Keeps the saved account details in static fields shared with AutoLogin, and stores them as
    /// one encoded line in Login.FileFullPath.
    /// </summary>
    internal class CheckAutoLogin
    {
        public static string userName;

        public static string passWord;

        public static string userType;

        /// <summary>
        /// Text taken from the file; only "1" allows auto login.
        /// </summary>
        public static string isAuto;

        /// <summary>
        /// Result of the last GetLoginData run, set by StartHandle.
        /// </summary>
        public static bool isAutoLogin;

        private Thread thisThread;

        /// <summary>
        /// Runs the file check on a new foreground thread; Login.LoginDataCheckComplete is then
        /// called on that thread, not on the UI thread.
        /// </summary>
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

        /// <summary>
        /// Reads the decoded first line, splits it on spaces and fills the static fields from
        /// key=value tokens. True only when all four values are present, auto is "1" and the type
        /// is "quick". Example: "username=al password=pw usertype=quick auto=1" gives true; with
        /// usertype=gamer it gives false.
        /// </summary>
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
            // A decoded line of one character or less is skipped, but the result below still reads
            // the static fields, which keep values from an earlier call.
            if (fileLines != null && fileLines.Length > 1)
            {
                string[] tokens = fileLines.Split(new char[]
                {
                    ' '
                });
                // Keys match as substrings, so one token can set several fields: "username=autox"
                // also sets isAuto to "autox". GetSaveData writes auto= last, so that token sets
                // isAuto afterwards. A value with a space is cut at the space.
                for (int i = 0; i < tokens.Length; i++)
                {
                    string token = tokens[i];
                    if (token.IndexOf("username") >= 0)
                    {
                        string[] userPair = token.Split(new char[]
                        {
                            '='
                        }, 2);
                        CheckAutoLogin.userName = userPair[1];
                    }
                    if (token.IndexOf("password") >= 0)
                    {
                        string[] passPair = token.Split(new char[]
                        {
                            '='
                        }, 2);
                        CheckAutoLogin.passWord = passPair[1];
                    }
                    if (token.IndexOf("usertype") >= 0)
                    {
                        string[] typePair = token.Split(new char[]
                        {
                            '='
                        }, 2);
                        CheckAutoLogin.userType = typePair[1];
                    }
                    if (token.IndexOf("auto") >= 0)
                    {
                        string[] autoPair = token.Split(new char[]
                        {
                            '='
                        }, 2);
                        CheckAutoLogin.isAuto = autoPair[1];
                    }
                }
            }
            return CheckAutoLogin.userName != null && CheckAutoLogin.passWord != null && CheckAutoLogin.userType != null && CheckAutoLogin.isAuto != null && CheckAutoLogin.isAuto == "1" && CheckAutoLogin.userType == "quick";
        }

        /// <summary>
        /// Returns the first line decoded, or null when the file is missing, unreadable, empty or
        /// not decodable; the reader is closed whether or not reading succeeded.
        /// </summary>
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
                    PublicData.LogString(MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
            }
            if (streamReader != null)
            {
                streamReader.Close();
            }
            return this.GetDeCode(line);
        }

        /// <summary>
        /// Decoding errors are logged in debug mode only and become null, which GetLoginData treats
        /// as no saved data.
        /// </summary>
        private string GetDeCode(string str)
        {
            if (str == null)
            {
                return null;
            }
            try
            {
                return FunEncode.desDecrypt(str);
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Encodes with FunEncode.EnCdoe and writes with FileMode.Create, replacing any earlier
        /// file. No line break is added, so GetFileLines reads the text back as its single line,
        /// and errors are only logged in debug mode.
        /// </summary>
        public static void SaveLoginData(string thisdata)
        {
            try
            {
                string encoded = FunEncode.EnCdoe(thisdata);
                FileStream fileStream = new FileStream(Login.FileFullPath, FileMode.Create);
                StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.UTF8);
                streamWriter.Write(encoded);
                streamWriter.Close();
                fileStream.Close();
            }
            catch (Exception ex)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Builds the line GetLoginData expects, in the order username, password, usertype, auto:
        /// ("al","pw","quick","1") gives "username=al password=pw usertype=quick auto=1". Values
        /// must not contain spaces, or GetLoginData will split them.
        /// </summary>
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

        /// <summary>
        /// Expected in the running program's base folder.
        /// </summary>
        public string AutoPatchEXEPatch = AppDomain.CurrentDomain.BaseDirectory + "update.exe";

        /// <summary>
        /// Version reported by UpdatePatch, kept for the later AutoLoginStart call.
        /// </summary>
        private static string MyVersion;

        private Thread thisThread;

        /// <summary>
        /// Static: true after each successful file, false after the first failure.
        /// </summary>
        public static bool DownloadComplete;

        /// <summary>
        /// Static text shown in a message box on failure; set when GetFileName, Download or
        /// MoveFileTozip fails.
        /// </summary>
        public static string _ErrorMessage;

        /// <summary>
        /// Creates the download folder before the thread starts, since Download writes into it
        /// without checking.
        /// </summary>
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

        /// <summary>
        /// Three outcomes: an error shows its message and continues to login; an update shows the
        /// download page and downloads on this callback thread; otherwise login continues. UI work
        /// is queued only when the callback arrives off the UI thread.
        /// </summary>
        private void cp_onCallBack(object sender, UpdatePatchEvent e)
        {
            CheckUpdate.MyVersion = e.CVer;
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
                    // Waits until the bar is shown: under Mono it has no handle before, and ProgsetMax and UpdatePro would skip it.
                    Login.thisForm.Invoke((MethodInvoker)delegate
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

        /// <summary>
        /// Hands UpdataProcess to the UI thread, since it shows a message box and closes the form.
        /// </summary>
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

        /// <summary>
        /// Downloads each listed file in the dictionary's enumeration order and stops at the first
        /// failure. Only a full run with no error message starts the patch; otherwise the message
        /// is shown and login continues. With an empty list the flag keeps its earlier value, false
        /// on a first run.
        /// </summary>
        public void DownloadStart()
        {
            foreach (double version in UpdatePatch.DownloadList.Keys)
            {
                // A URL not ending in a .zip file name stops the loop before anything is fetched
                // for it.
                string fileName = this.GetFileName(UpdatePatch.DownloadList[version]);
                if (fileName != null)
                {
                    if (!this.Download(fileName, UpdatePatch.DownloadList[version], version))
                    {
                        CheckUpdate.DownloadComplete = false;
                        break;
                    }
                    CheckUpdate.DownloadComplete = true;
                }
                else
                {
                    CheckUpdate._ErrorMessage = UpdatePatch.DownloadList[version] + " 更新文件錯誤！";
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

        /// <summary>
        /// Takes the text after the last '/' and accepts it only with a dot past its first
        /// character and the exact extension "zip". Examples: ".../p12.zip" gives "p12.zip";
        /// "p12.ZIP" and "p12.zip?x=1" give null; a URL with no '/' is taken whole.
        /// </summary>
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

        /// <summary>
        /// Streams the file to a temp name with progress, then renames it: "p12.zip" loses four
        /// characters and is written as DownloadDIR + "p12.tmp". No proxy is used and a redirect is
        /// not followed; any exception sets the error message and returns false.
        /// </summary>
        public bool Download(string DownloadFilename, string URL, double ver)
        {
            string tempFile = DownloadFilename.Substring(0, DownloadFilename.Length - 4);
            tempFile = this.DownloadDIR + tempFile + ".tmp";
            // A failed delete is ignored; FileMode.Create below then overwrites the file or fails
            // into the catch.
            if (File.Exists(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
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
                // The reported length becomes the bar's maximum; the running total in the loop is
                // measured against it.
                Login.ProgsetMax((int)contentLength);
                FileStream fileStream = new FileStream(tempFile, FileMode.Create);
                Stream responseStream;
                using (responseStream = httpWebResponse.GetResponseStream())
                {
                    byte[] buffer = new byte[512];
                    int bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                    int totalRead = 0;
                    while (bytesRead > 0)
                    {
                        // Total of all bytes so far: after three full 512-byte reads it is 1536.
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
                return this.MoveFileTozip(tempFile, DownloadFilename, ver);
            }
            catch
            {
                CheckUpdate._ErrorMessage = URL + " 無法下載更新！";
                return false;
            }
        }

        /// <summary>
        /// Renames the temp file to the version-prefixed name, replacing any file of that name: ver
        /// 1.5 and "p12.zip" give DownloadDIR + "1.5_p12.zip". ver.ToString uses the current
        /// culture, so the decimal mark may be a comma. A missing source still returns true.
        /// </summary>
        private bool MoveFileTozip(string src, string fileName,double ver)
        {
            string zipFilename = this.DownloadDIR + ver.ToString() + "_" + fileName;
            try
            {
                if (File.Exists(src))
                {
                    if (File.Exists(zipFilename))
                    {
                        File.Delete(zipFilename);
                    }
                    File.Move(src, zipFilename);
                    // After Move the source is gone, and File.Delete on a missing file does not
                    // throw.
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

        /// <summary>
        /// Shows the message, starts update.exe with four arguments and closes the login form
        /// whether or not the start succeeded.
        /// </summary>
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
                    // Order: this process's id, the download folder, the launcher's file, then
                    // PublicData.VersionDoc. Example: the folder C:\A\Download\ is passed as
                    // "C:\A\Download\\".
                    string arguments = currentProcess.Id.ToString() + " " + quote(this.DownloadDIR) + " " + quote(fileName) + " " + quote(PublicData.VersionDoc);
                    Process.Start(new ProcessStartInfo(this.AutoPatchEXEPatch)
                    {
                        Arguments = arguments
                    });
                }
                catch
                {
                }
                // Also runs when Process.Start threw, so the form closes in that case too.
                Login.DirectCloseForm(0, null);
            }
        }
    }
}
