/*
 * Parses a semicolon-separated cookie header from login into static fields and copies each
 * name=value pair into the browser cookie stores. LoginCookieCheck drives the parse. It clears
 * skey and authcode, then runs each piece through CookieToValue, which fills the session, auth and
 * profile fields, and through SetbrowserCookie, which writes to the CefSharp global cookie manager
 * and to WindowsApi.InternetSetCookie. It succeeds only when both skey and authcode were found,
 * and hands them to SetHttpCookie. GetUserIcon separately downloads an avatar on a
 * BackgroundWorker to a file under the user data directory, and the completion handler loads that
 * file into GameBrowser.logoBox.
 */
using CefSharp;
using FunClass;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows.Forms;

namespace GameBrowser
{
    internal class LoginSetting
    {
        private static string skey = null;
        private static string authcode = null;

        public static string Uaername = null;
        public static string UserId = null;
        public static string UserType = null;
        public static string iCon = null;

        private static long unixTimestamp = PublicData.GetCookieTime();

        public static bool LoginCookieCheck(string cookieString)
        {
            if (cookieString != null)
            {
                var cookies = cookieString.Split(';');
                // Cleared before the loop so success depends only on this header. The profile
                // fields are not reset, and keep earlier values when a header lacks them.
                skey = null;
                authcode = null;
                foreach (var cookie in cookies)
                {
                    // Spaces and CRLF are removed anywhere in the piece, not just at the ends, so
                    // ' a=b c' becomes 'a=bc'.
                    var pair = cookie.Replace(" ", "").Replace("\r\n", "");
                    CookieToValue(pair);
                    SetbrowserCookie(pair);
                }


                // Both must be present. A header with only one of them returns false and leaves
                // SetHttpCookie's values unchanged.
                if (skey != null && authcode != null)
                {
                    SetHttpCookie.LoginSkey = skey;
                    SetHttpCookie.LoginAuthCode = authcode;
                    return true;
                }
            }

            return false;
        }

        public static bool isSkey(string value)
        {
            var prefix = GameBrowser.Skeyname + "=";
            // The prefix must start at position 0 of the trimmed text, so a cookie whose name
            // merely ends with the configured name does not match.
            if (value.Trim().IndexOf(prefix) == 0)
            {
                return true;
            }

            return false;
        }

        public static bool isAuthcode(string value)
        {
            var prefix = GameBrowser.AuthCodename + "=";
            if (value.Trim().IndexOf(prefix) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each piece is split at its first '=' only, so a value that contains '=' is kept whole.
        /// </summary>
        private static void CookieToValue(string value)
        {
            if (isSkey(value.Trim()))
            {
                skey = value.Trim().Split(new[] { '=' }, 2)[1].Trim();
            }

            if (isAuthcode(value.Trim()))
            {
                authcode = value.Trim().Split(new[] { '=' }, 2)[1].Trim();
            }

            if (value.Trim().IndexOf("pellarel_username=") == 0)
            {
                Uaername = URLDecode(value.Trim().Split(new[] { '=' }, 2)[1].Trim());
            }

            if (value.Trim().IndexOf("pellarel_uid=") == 0)
            {
                UserId = URLDecode(value.Trim().Split(new[] { '=' }, 2)[1].Trim());
            }

            if (value.Trim().IndexOf("pellarel_login_type=") == 0)
            {
                // Unlike the other profile values, the login type is stored without URL decoding.
                UserType = value.Trim().Split(new[] { '=' }, 2)[1].Trim();
            }

            if (value.Trim().IndexOf("pellarel_icon=") == 0)
            {
                iCon = URLDecode(value.Trim().Split(new[] { '=' }, 2)[1].Trim());
            }
        }

        public static void SetbrowserCookie(string value)
        {
            // Needs at least one character before the first '=', so pieces like '=x' or with no
            // '=' are skipped. 'a=' still passes with an empty value.
            if (value.Trim().IndexOf("=") > 0)
            {
                var pair = value.Trim().Split(new[] { '=' }, 2);
                SetCookie(pair[0], pair[1]);
            }
        }

        public static void SetCookie(string name, string value)
        {
            try
            {
                // Wait blocks the caller until the CEF store finishes. Any exception here is
                // swallowed, and the WinINet write below still runs.
                Cef.GetGlobalCookieManager().SetCookieAsync("http://.pellarel.example", new CefSharp.Cookie
                {
                    Creation = DateTime.Now,
                    Domain = ".pellarel.example",
                    Name = name.Trim(),
                    Value = value.Trim(),
                    HttpOnly = false,
                    Path = "/",
                    Expires = new DateTime(2100, 1, 1)
                }).Wait();
            }
            catch
            {
               
            }

            //原使用cookie驗證方式
            if (value.Length > 1)
            {
                // Only values longer than one character reach this write, although the CEF store
                // above received every value.
                try
                {
                    WindowsApi.InternetSetCookie("https://pellarel.com", name.Trim(),
                        value.Trim() + ";path=/;expires=Thu,01-Jan-2099 00:00:01 GMT");
                }
                catch
                {
                    PublicData.LogString("SetCookie : " + name.Trim());
                }
            }
        }


        public static string URLDecode(string value)
        {
            return PublicData.URLDecode(value);
        }
        
        /// <summary>
        /// 取得使用者頭像
        /// </summary>
        public static void GetUserIcon(string usericon)
        {
            // DoWork runs on a pool thread. RunWorkerCompleted is raised on the synchronization
            // context captured by RunWorkerAsync, so when started from the UI thread the handler
            // may touch logoBox directly.
            var worker = new BackgroundWorker();
            worker.RunWorkerCompleted += DownloadUserImageComplete;
            worker.DoWork += DownloadUserIcon;
            worker.RunWorkerAsync(usericon);
        }
        

        public static void DownloadUserIcon(object sender, DoWorkEventArgs e)
        {
            var url = HttpUtility.UrlDecode((string) e.Argument);

            // The old file is deleted first, so if the download or decode fails, the completion
            // handler finds no file and the logo keeps its current image.
            if (File.Exists( PublicData.UserDataDir + "xz.png"))
            {
                File.Delete(PublicData.UserDataDir + "xz.png");
            }

            try
            {
                // This callback is process-wide on ServicePointManager, so it applies to every
                // later HTTPS request made through it, not only this download.
                ServicePointManager.ServerCertificateValidationCallback = ValidateRemoteCertificate;
                var client = new WebClient();
                var stream = new MemoryStream(client.DownloadData(url));
                var icon = Image.FromStream(stream);
                icon.Save(PublicData.UserDataDir + "xz.png");
            }
            catch
            {
            }
        }
       
        /// <summary>
        /// 驗證遠端憑證
        /// </summary>
        private static bool ValidateRemoteCertificate(
            object sender,
            X509Certificate cert,
            X509Chain chain,
            SslPolicyErrors error)
        {
            // Accepts the certificate only when the default checks reported no policy error.
            return error == SslPolicyErrors.None;
        }

        public static void DownloadUserImageComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Loading from a byte copy keeps the file from staying locked by the Image, so the
                // next download can delete it.
                var image = Image.FromStream(new MemoryStream(File.ReadAllBytes(PublicData.UserDataDir + "xz.png")));
                GameBrowser.logoBox.Image = image;
            }
            catch
            {
            }

            // Runs even when loading failed, so the box is repainted either way.
            GameBrowser.logoBox.Refresh();
        }
    }
}
