/*
 * Collects the name and value of every cookie in the global CEF cookie store and appends them to
 * the static cookieString as lines of the form "name = value;". The private visitor gathers the
 * pairs one call at a time and passes the whole list to the callback once the last cookie arrives.
 */
using CefSharp;
using System;
using System.Collections.Generic;
using System.Text;

namespace GameBrowser
{
    class CefShareCookie
    {
        public static string cookieString;

        public static void ViewAllCookies()
        {
           
            StringBuilder sb = new StringBuilder();

            using (var cookieVisitor = new CookieMonster((all_cookies) =>
            {

                foreach (var item in all_cookies)
                {
                    sb.AppendLine(item.Item1 + " = " + item.Item2 + ";");
                }
                SetCookieString(sb.ToString());
             
            }))
            {               
                Cef.GetGlobalCookieManager().VisitAllCookies(cookieVisitor);
                
            }
        }


        public static void SetCookieString(string value)
        {
            // Appends rather than replaces, so each visit adds a full listing after any earlier
            // one.
            cookieString += value;
         }


        private class CookieMonster : ICookieVisitor, IDisposable
        {
            private readonly Action<IEnumerable<Tuple<string, string>>> useAllCookies;
            private readonly List<Tuple<string, string>> cookies = new List<Tuple<string, string>>();

            public CookieMonster(Action<IEnumerable<Tuple<string, string>>> useAllCookies)
            {
                this.useAllCookies = useAllCookies;
            }

            public bool Visit(Cookie cookie, int count, int total, ref bool deleteCookie)
            {
                cookies.Add(new Tuple<string, string>(cookie.Name, cookie.Value));
                
                    // count is zero-based, so with 3 cookies the list is handed over when count is
                    // 2.
                    if (count == total - 1)
                    {
                        useAllCookies(cookies);                  
                    }

                // Returning true continues the visit, and deleteCookie stays false, so every
                // cookie is kept.
                return true;
            }

            void IDisposable.Dispose()
                {

                }
        }
    }
}
