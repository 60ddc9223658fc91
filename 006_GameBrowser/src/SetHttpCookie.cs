/*
 * Keeps the session key and auth code stored by LoginSetting.LoginCookieCheck and turns them into
 * cookies. HttpCookie builds a fresh static CookieContainer holding them plus a client-type
 * cookie. IECookie writes the same two values through WindowsApi.InternetSetCookie. Start runs
 * HttpCookie on a new thread without waiting, so myCookieContainer is replaced asynchronously.
 */
using FunClass;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Web;

namespace GameBrowser
{
    internal class SetHttpCookie
    {
        public static CookieContainer myCookieContainer;
        public static string LoginSkey;
        public static string LoginAuthCode;

        public static bool isStartup = true;

        public static void Start()
        {
            var thread = new Thread(HttpCookie);
            thread.Start();
        }

        public static void HttpCookie()
        {
            // Assigned before any cookie is added, so another thread may see a partly filled
            // container. If an Add throws, the remaining cookies are skipped and only the log
            // entry is written.
            myCookieContainer = new CookieContainer();
            try
            {
                Cookie skey = new Cookie("skey", LoginSkey);
                skey.Domain = ".pellarel.com";
                myCookieContainer.Add(skey);

                Cookie authcode = new Cookie("authcode", LoginAuthCode);
                authcode.Domain = ".pellarel.com";
                myCookieContainer.Add(authcode);
                Cookie clientType = new Cookie("clienttype", "1");
                clientType.Domain = ".pellarel.com";
                myCookieContainer.Add(clientType);
            }
            catch
            {
                PublicData.LogString("SetCookie Error");
            }
        }

        public static void IECookie()
        {
            try
            {
                WindowsApi.InternetSetCookie("https://pellarel.com", "skey",
                    LoginSkey + ";path=/;expires=Thu,01-Jan-2099 00:00:01 GMT");
                WindowsApi.InternetSetCookie("https://pellarel.com", "authcode",
                    LoginAuthCode + ";path=/;expires=Thu,01-Jan-2099 00:00:01 GMT");
            }
            catch
            {
                PublicData.LogString("SetCookie : skey authcode");
            }
        }
    }
}
