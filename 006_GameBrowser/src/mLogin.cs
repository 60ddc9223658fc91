/*
 * Performs a two-step HTTP login on a background thread and reports the outcome in the static
 * isAutoSuccess. AutoLoginDo posts the time, a signature from GetClientKey, the URL-encoded user
 * name and password, and the login type. An alert-script reply is stored in ErrorMess. Otherwise
 * GetString scrapes otp and signmsg from the returned HTML, and next posts them to the second
 * endpoint. The cookie header collected there becomes AutologinCookie, and the login succeeds only
 * if LoginSetting.LoginCookieCheck accepts it. The static userName, passWord and userType are read
 * when the thread runs.
 */
using FunClass;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace GameBrowser
{
   
     internal class mLogin
    {
        private string _time;
        /// <summary>
        /// Created lazily by m_AppLoginSign and shared by all instances. GetClientKey overwrites
        /// its four entries on each call.
        /// </summary>
        private static Dictionary<string, string> LoginSign = null;
        public string box_Key = "YOUR_BOX_KEY";
        private string otp;
        private string signmsg;
        /// <summary>
        /// 0 while running (set by Tdstart), 1 on success, 2 on failure. Written from the worker
        /// thread.
        /// </summary>
        public static int isAutoSuccess;
        public static string AutologinCookie;


        public static string userName;
        public static string passWord;
        public static string ErrorMess;
        public static string userType = "quick";

        public void start()
        {
        }

        public void Tdstart()
        {
            // Reset before the thread starts, so a poller does not see the previous run's result.
            isAutoSuccess = 0;
            var autoLogin = new Thread(AutoLoginDo);
            autoLogin.Start();
        }

        public void AutoLoginDo()
        {
            HttpWebRequest autologincon = null;
            HttpWebResponse autologinres = null;
            //取得使用者帳號密碼類型
            if (userType.Equals("uid"))
            {
                // For the uid login type, the user name is replaced before signing, so the signed
                // and posted username match.
                userName = BCefSetting.user_Id;
            }

            // Must run before the post body is built, since it also sets _time, which is both
            // signed and posted.
            var clientKey = GetClientKey();
            PublicData.LogString(" Key " + clientKey);
            PublicData.LogString(" time " + _time);
            PublicData.LogString(" username " + userName);

            var url =
                "https://login.pellarel.com/widget/login/main&do=login";
            var autologinCookiec = new CookieContainer();
            try
            {
                var autologinPostData = "time=" + _time + "&code=" + clientKey +
                                        "&username=" + HttpUtility.UrlEncode(userName) + "&password=" + HttpUtility.UrlEncode(passWord) + "&login_type=" + userType;

                autologincon = (HttpWebRequest) WebRequest.Create(url);
                autologincon.UserAgent = PublicData.GetUserAgent();
                autologincon.Credentials = CredentialCache.DefaultCredentials;
                autologincon.Method = "POST";
                autologincon.ContentType = "application/x-www-form-urlencoded";
                if (autologinCookiec != null)
                {
                    autologincon.CookieContainer = autologinCookiec;
                }
                else
                {
                    autologincon.CookieContainer = new CookieContainer();
                    autologinCookiec = autologincon.CookieContainer;
                }

                autologincon.KeepAlive = true;

                // ContentLength is the UTF-8 byte count, not the string length.
                var byteData = Encoding.UTF8.GetBytes(autologinPostData);
                autologincon.ContentLength = byteData.Length;

                //寫入 Post Body Message 資料流  
                var postStream = autologincon.GetRequestStream();
                postStream.Write(byteData, 0, byteData.Length);
                postStream.Close();

                autologinres = (HttpWebResponse) autologincon.GetResponse();

                string body;
                //讀取回傳的資料  
                using (var reader = new StreamReader(autologinres.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    body = reader.ReadToEnd();
                }

                // The body has already been read, so the connection can be released
                // before parsing.
                autologincon.Abort();
                autologinres.Close();

                PublicData.LogString(body);
                // A non-null result means the server answered with its alert page. The text is
                // kept in ErrorMess and the run counts as failure.
                ErrorMess = GetErrorMessage(body);
                if (ErrorMess != null)
                {
                    isAutoSuccess = 2;
                }
                else
                {
                    GetString(body);
                    // If either value is missing, the reply was not the expected form, and the
                    // second request is never sent.
                    if (otp == null || signmsg == null)
                    {
                        isAutoSuccess = 2;
                    }
                    else
                    {
                        next();
                    }
                }
            }
            catch
            {
                // GetResponse throws WebException for error status codes, so those, network errors
                // and parsing errors all end as failure.
                isAutoSuccess = 2;
            }
        }

        public string GetErrorMessage(string value)
        {
            var prefix = "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">" +
                       "<script language=\"javascript\">alert(\"";
            var suffix = "\");</script><script language=\"javascript\">history.go(-1);</script>";
            // Only a body beginning exactly with the prefix counts. Removing prefix and suffix
            // leaves the alert text, so alert("Bad login") yields Bad login.
            if (value.IndexOf(prefix) == 0)
            {
                return value.Replace(prefix, "").Replace(suffix, "");
            }

            return null;
        }

        public void GetString(string page)
        {
            // Splitting at '>' leaves roughly one tag per piece. In a piece naming otp or signmsg
            // past position 0, each space-separated token containing 'value' loses 'value=' and
            // single quotes, so value='abc' gives abc. The last matching token wins.
            var parts = page.Split('>');
            for (var i = 0; i <= parts.Count() - 1; i++)
            {
                if (parts[i].IndexOf("otp") > 0)
                {
                    var tokens = parts[i].Split(' ');
                    for (var t = 0; t <= tokens.Count() - 1; t++)
                    {
                        if (tokens[t].IndexOf("value") >= 0)
                        {
                            otp = tokens[t].Replace("value=", "");
                            otp = otp.Replace("'", "");
                        }
                    }
                }

                if (parts[i].IndexOf("signmsg") > 0)
                {
                    var tokens = parts[i].Split(' ');
                    for (var t = 0; t <= tokens.Count() - 1; t++)
                    {
                        if (tokens[t].IndexOf("value") >= 0)
                        {
                            signmsg = tokens[t].Replace("value=", "");
                            signmsg = signmsg.Replace("'", "");
                        }
                    }
                }
            }
        }

        public void next()
        {
            HttpWebRequest autologincon = null;
            HttpWebResponse autologinres = null;

            var url = "https://passport.pellarel.com/index.php?method=login";
            var autologinCookiec = new CookieContainer();
            try
            {
                var autologinPostData = "otp=" + HttpUtility.UrlEncode(otp) +
                                        "&signmsg=" + HttpUtility.UrlEncode(signmsg);

                autologincon = (HttpWebRequest) WebRequest.Create(url);
                autologincon.UserAgent = PublicData.GetUserAgent();
                autologincon.Credentials = CredentialCache.DefaultCredentials;
                autologincon.Method = "POST";
                autologincon.ContentType = "application/x-www-form-urlencoded";
                if (autologinCookiec != null)
                {
                    autologincon.CookieContainer = autologinCookiec;
                }
                else
                {
                    autologincon.CookieContainer = new CookieContainer();
                    autologinCookiec = autologincon.CookieContainer;
                }

                autologincon.KeepAlive = true;

                var byteData = Encoding.UTF8.GetBytes(autologinPostData);
                autologincon.ContentLength = byteData.Length;

                //寫入 Post Body Message 資料流  
                var postStream = autologincon.GetRequestStream();
                postStream.Write(byteData, 0, byteData.Length);
                postStream.Close();

                autologinres = (HttpWebResponse) autologincon.GetResponse();

                string body;
                //讀取回傳的資料  
                using (var reader = new StreamReader(autologinres.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    body = reader.ReadToEnd();
                }

                autologincon.Abort();
                autologinres.Close();

                // The cookies set by this response are read back from the request's container.
                // GetCookieHeader flattens them into 'name=value; name=value' form, which
                // LoginCookieCheck splits on ';'.
                autologinres.Cookies = autologincon.CookieContainer.GetCookies(autologincon.RequestUri);

                AutologinCookie = autologincon.CookieContainer.GetCookieHeader(autologincon.RequestUri);

                autologincon.Abort();
                autologinres.Close();
                // Success needs both the session key and auth code in that header. Otherwise
                // control falls through to the failure assignment below.
                if (LoginSetting.LoginCookieCheck(AutologinCookie))
                {
                    isAutoSuccess = 1;
                    return;
                }
            }
            catch
            {
                isAutoSuccess = 2;
            }

            //自動登入失敗
            isAutoSuccess = 2;
        }

        private string GetClientKey()
        {
            // Seconds since the Unix epoch in UTC, truncated to int.
            var unixTimestamp = (int) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            _time = unixTimestamp.ToString();
            m_AppLoginSign["username"] = userName;
            m_AppLoginSign["password"] = passWord;
            m_AppLoginSign["code"] = box_Key;
            m_AppLoginSign["time"] = _time;
            // LoginSign is the dictionary just filled through m_AppLoginSign. box_Key is signed as
            // 'code' and is also appended before the final hash.
            return M_Encryption(LoginSign, box_Key);
        }

        private string M_Encryption(Dictionary<string, string> dic, string key)
        {
            // Built inside out: String_Generate on the dictionary, then getHashSha256, then
            // Base64. The key is appended to that text and the whole is passed to Md5.
            return PublicData.Md5(PublicData.Base64(PublicData.getHashSha256(PublicData.String_Generate(dic))) + key);
        }


        public static Dictionary<string, string> m_AppLoginSign => LoginSign ?? (LoginSign = new Dictionary<string, string>());
    }
}
