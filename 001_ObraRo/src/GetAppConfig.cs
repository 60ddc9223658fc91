/*
 * Downloads a key=value configuration text from the patch location on a worker thread, fills
 * shared static settings from it, saves the raw text to disk, and reports back on the login form's
 * thread. That callback then starts the address lookup and the update check. start must run first,
 * and the index, login and keep-online URLs, the internal address list and the lookup URL are only
 * usable after GetConfigCheckComplete has run. Keys not handled by name are kept in _Config, which
 * CheckExcludeUrl scans to decide how a URL should open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Threading;
using FunClass;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ObraRo {
    class GetAppConfig{
      /// <summary>
      /// Set by GetMyIPAddress to the first dotted four-number group in the lookup response, or to
      /// an empty string when the response has none; it stays null if the request fails.
      /// </summary>
      public static String ThisIPAddress = null;
      /// <summary>
      /// Each entry is "key=value" with both parts trimmed and non-empty, in the order the lines
      /// appeared in the downloaded text.
      /// </summary>
      public static List<String> _Config = new List<String>();
      public static string Index=null;
      public static string LoginURL=null;
      public static string KeepOnlineURL = null;
      public static string InternalIP = null;
      public static string GetMyIPURL = null;
      /// <summary>
      /// Set before GetConfigCheckComplete runs, so the UI-thread callback can choose between
      /// failing and continuing.
      /// </summary>
      public static bool isError = false;
        private Thread td;
      public static bool isInternalIP() {

            if (InternalIP != null && ThisIPAddress !=null) {
                try {
                    string[] InternalIps = InternalIP.Split('\n');
                    if (InternalIps.Length > 0) {
                        foreach (string ip in InternalIps) {

                            if (ip.Trim().Equals(ThisIPAddress.Trim())) {
                                return true;
                            }
                        }
                    }
                } catch {

                }
            }
            return false;
        }
      public static void GetMyIPAddress() {
            if (GetMyIPURL != null) {
                HttpWebRequest req = WebRequest.Create(GetMyIPURL) as HttpWebRequest;
                req.Method = "GET";
                req.ContentType = "application/x-www-form-urlencoded";
                req.UserAgent = PublicData.GetUserAgent();
                string IP = string.Empty;
                req.KeepAlive = false;
                try {
                    WebResponse response = req.GetResponse();
                    using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                        string IPAddressInfo = sr.ReadToEnd();
                        // Takes the first run of four 1–3 digit groups joined by dots without
                        // checking that each is at most 255; when nothing matches, IP stays empty
                        // rather than null.
                        string patt = @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}";
                        IP = Regex.Match(IPAddressInfo, patt).ToString();
                    }
                } catch {
                    // the lookup runs on its own thread: a failure leaves the address unknown
                    return;
                }
                // Reached only after a successful read, so a failed request leaves the earlier
                // value, which is null at startup.
                ThisIPAddress = IP;
            }
        }
      public static int CheckExcludeUrl(String url) {
            if (_Config.Count < 1) {
                return 0;
            }

            foreach (String item in _Config) {
                int equalsAt = item.IndexOf('=');
                // ExcludeDoIt only adds entries that contain "=", so the key is the text before
                // the first "=" and the value is everything after it.
                string firstValue = item.Substring(0, equalsAt);
                string lastValue = item.Substring(equalsAt + 1, item.Length - (equalsAt + 1));

                if (url.IndexOf(lastValue) >= 0 && firstValue.Equals("facebook")) {
                    return 1;
                }
                if (url.IndexOf(lastValue) >= 0 && firstValue.Equals("exclude")) {
                    return 2;
                }
                if (url.IndexOf(lastValue) >= 0 && firstValue.Equals("ieconfig")) {
                    return 5;
                }
            }
            return 3;
        }

        /// <summary>
        /// Runs DoIt on a new foreground thread; the caller returns at once and sees the outcome
        /// only through GetConfigCheckComplete.
        /// </summary>
        public void start() {
            td = new Thread(DoIt);
            td.Start();
        }
        public void GetConfigCheckComplete() {
            // The work runs only when this is called from a thread other than the login form's,
            // which is the case when DoIt calls it from the worker thread.
            if (Login.thisForm.InvokeRequired) {
                Login.thisForm.BeginInvoke(new MethodInvoker(() => {
                    if (isError) {
                        MessageBox.Show("獲取配置失敗！");
                        BoxForm.DirectCloseForm(0);
                        return;
                    }
                    // The address lookup gets its own thread so a slow response does not hold up
                    // the UI; its result reaches ThisIPAddress later, where isInternalIP reads it.
                    Thread ipThread = new Thread(GetMyIPAddress);
                    ipThread.Start();
                    CheckUpdate funUpdate = new CheckUpdate();
                    funUpdate.Start();
                }));
            }
        }
        private void DoIt() {
            string patchUrl = UpdatePatch.ReadPachURL();
            if (patchUrl ==null) {
                MessageBox.Show("配置文件錯誤！");
                Login.thisForm.BeginInvoke(new MethodInvoker(() => BoxForm.DirectCloseForm(0)));
                return;
            }
            // Appending the time value makes the request URL different on each run.
            String time = PublicData.GetCookieTime().ToString();
            String url = patchUrl + "/config.ini" + "?value=" + time;
            String html = HttpDownload(url);
            // The load counts as successful only if the download returned text and ExcludeDoIt
            // kept at least one generic entry.
            if (html !=null && ExcludeDoIt(html)) {
                isError = false;
                GetConfigCheckComplete();
            }else {
                isError = true;
                GetConfigCheckComplete();
            }
        }
        private void SaveConfig(String html) {
            // FileMode.Create replaces any earlier saved copy, and the full downloaded text,
            // comment lines included, is written as UTF-8.
            FileStream aFile = new FileStream(PublicData.SaveDataDir + "\\config", FileMode.Create);
            StreamWriter stream = new StreamWriter(aFile, Encoding.UTF8);
            stream.Write(html);
            stream.Close();
            aFile.Close();
        }
        private bool ExcludeDoIt(String Html) {
            if (Html != null) {

                string[] lines = Html.Split('\n');
                foreach (string item in lines) {
                    string line = item.Replace("\r", "");
                    line = line.Trim();
                    if (line.Length > 0) {
                        // Lines starting with "#" are comments, and a line needs an "=" after its
                        // first character; "=abc" is skipped because IndexOf returns 0.
                        if (!line.Substring(0, 1).Equals("#") && line.IndexOf('=') > 0) {
                            int equalsAt = line.IndexOf('=');
                            string firstValue = StringReplace(line.Substring(0, equalsAt));
                            string lastValue = StringReplace(line.Substring(equalsAt+1, line.Length -(equalsAt+1)));
                            if (firstValue.Length > 0 && lastValue.Length > 0) {
                                if (firstValue.Equals("index")) {
                                    // The test is > 0, not >= 0, so the domain must appear after
                                    // the first character; otherwise the built-in default address
                                    // is used.
                                    if (lastValue.IndexOf("pellarel.example") > 0) {
                                        Index = lastValue;
                                    }else {
                                        Index = "http://www.pellarel.example";
                                    }
                                }else if (firstValue.Equals("internal")) {
                                    try {
                                        // The value is stored decrypted. If decryption throws,
                                        // InternalIP keeps its earlier value, and isInternalIP
                                        // returns false while that value is null.
                                        InternalIP = FunEncode.desDecrypt(lastValue);
                                    }
                                    catch {

                                    }
                                }
                                else if (firstValue.Equals("login")) {
                                    if (lastValue.IndexOf("pellarel.example") > 0) {
                                        LoginURL = lastValue;
                                    }else {
                                        LoginURL = "http://login.pellarel.example/login?do=box&url=http%3A%2F%2Flogin.pellarel.example%2F%3Fdo%3Dbox_loading";
                                    }
                                }
                                else if (firstValue.Equals("online")) {
                                    if (lastValue.IndexOf("pellarel.example") > 0) {
                                        KeepOnlineURL = lastValue;
                                    }
                                    else {
                                        KeepOnlineURL = "http://www.pellarel.example/part/updateonline.php";
                                    }
                                }else if (firstValue.Equals("ip")) {
                                      GetMyIPURL = lastValue;
                                }else {
                                    // Any other key, including facebook, exclude and ieconfig, is
                                    // kept for CheckExcludeUrl.
                                    _Config.Add(firstValue + "=" + lastValue);
                                }
                            }
                        }
                    }
                }
                // Success depends only on generic entries: a file with only index, login, online,
                // internal and ip lines sets those fields but still returns false and is not
                // saved.
                if (_Config.Count > 0) {
                    SaveConfig(Html);
                    return true;
                }
                    
            }
            return false;
        }

        /// <summary>
        /// Proxy = null bypasses the system proxy. Any download error is swallowed and returned as
        /// null, which DoIt treats as failure.
        /// </summary>
        private String HttpDownload(String URL) {
            WebClient client = new WebClient();
            client.Proxy = null;
            try {
                return client.DownloadString(URL);
            } catch {

            }
            return null;
        }

        private string StringReplace(string value) {
            string trimmed = value.Replace("\r\n", "");
            trimmed = trimmed.Replace("\r", "");
            return trimmed.Trim();
        }
    }
}
