/*
 * Holds the login key and auth code and, on a new thread, builds from them a shared cookie
 * container for the site's domain, which TimersDoIt sends with its online check. The first
 * completed run also starts that ten-minute check on the main form's thread. IECookie writes the
 * same two values into the system's Internet cookie store through WindowsApi. LoginSkey and
 * LoginAuthCode must be set before Start or IECookie is called.
 */
using System.Threading;
using System.Net;
using FunClass;
using System.Windows.Forms;

namespace ObraRo {
    class SetHttpCookie {
        public static CookieContainer myCookieContainer;
        public static string LoginSkey;
        public static string LoginAuthCode;
        public static bool isStartup =true;
        public static void Start() {
            Thread thread = new Thread(HttpCookie);
            thread.Start();
        }

        public static void HttpCookie() {
            // A new container replaces the old one on each run, so requests that read it
            // afterwards carry only these three cookies.
            myCookieContainer = new CookieContainer();
            try {
                Cookie cookie = new Cookie("skey", LoginSkey);
                cookie.Domain = ".pellarel.example";
                myCookieContainer.Add(cookie);
                cookie = new Cookie("authcode", LoginAuthCode);
                cookie.Domain = ".pellarel.example";
                myCookieContainer.Add(cookie);
                cookie = new Cookie("clienttype", "1");
                cookie.Domain = ".pellarel.example";
                myCookieContainer.Add(cookie);
            } catch {
                // If an Add throws, cookies added before it stay in the container and the error is
                // only logged.
                PublicData.LogString("SetCookie Error");
            }
            // Only the first run starts the timer; isStartup is cleared on the UI thread right
            // after the timer is created.
            if (isStartup) {
                if (BoxForm.MainForm.InvokeRequired) {
                    BoxForm.MainForm.BeginInvoke(new MethodInvoker(() => {
                            //Start Check OnLine
                            TimersDoIt timersStart = new TimersDoIt();
                            timersStart.TimeerCheckHandle();
                        isStartup = false;
                    }));
                }
            }
        }

        public static void IECookie() {
            try {
                WindowsApi.InternetSetCookie("http://pellarel.example", "skey", LoginSkey+ ";path=/;expries=Thu,01-Jan-2020 00:00:01 GMT");
                WindowsApi.InternetSetCookie("http://pellarel.example", "authcode", LoginAuthCode + ";path=/;expries=Thu,01-Jan-2020 00:00:01 GMT");
            } catch {
                PublicData.LogString("SetCookie Error");
            }
            if (BoxForm.MainForm.InvokeRequired) {
                BoxForm.MainForm.BeginInvoke(new MethodInvoker(() => {
                   
                }));
            }
        }
    }
}
