/*
 * Gathers the name and value of every cookie in CEF's global cookie store into the static
 * cookieString, one "name = value;" line per cookie. ViewAllCookies hands a CookieMonster visitor
 * to VisitAllCookies. The visitor collects the pairs and calls the callback when the last cookie
 * arrives, and that text is appended to what is already stored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Net;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

namespace ObraRo
{
    class CefShareCookie
    {
        public static string cookieString;

        public static void ViewAllCookies()
        {
            var sb = new System.Text.StringBuilder();

            var visitor = new CookieMonster(all_cookies =>
                       {
                           foreach (var cookie in all_cookies)
                           {
                               sb.AppendLine(cookie.Item1 + " = " + cookie.Item2 + ";");
                           }
                           SetCookieString(sb.ToString());
                       });

            Cef.GetGlobalCookieManager().VisitAllCookies(visitor);
        }
        public static void SetCookieString(string value) 
        {
            // Appends instead of replacing, so repeated calls accumulate every earlier result.
            cookieString += value;
        }

        class CookieMonster : ICookieVisitor
        {
            readonly Action<IEnumerable<Tuple<string, string>>> useAllCookies;
            readonly List<Tuple<string, string>> cookies = new List<Tuple<string, string>>();

            public CookieMonster(Action<IEnumerable<Tuple<string, string>>> useAllCookies)
            {
                this.useAllCookies = useAllCookies;
            }

            public bool Visit(CefSharp.Cookie cookie, int count, int total, ref bool deleteCookie)
            {
                cookies.Add(new Tuple<string, string>(cookie.Name, cookie.Value));

                // count is zero-based, so with total 3 the callback runs when count is 2.
                if (count == total - 1)
                {
                    useAllCookies(cookies);
                }
                // Returning true continues the visit. deleteCookie is left unchanged, so this
                // visitor never asks for a cookie to be deleted.
                return true;
            }

            void IDisposable.Dispose()
            {
            }
        }
    }
}
