// Stand-in for CefSharp (the embedded Chromium browser, a renderer that is not rebuilt here): it shows
// pages plainly. This file: the engine's start and settings, and the one cookie store that every
// ChromiumWebBrowser sends from and saves into, kept in a file under SetStoragePath's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using NetCookie = System.Net.Cookie;

namespace CefSharp
{
    public static class Cef
    {
        internal static CefSettings Settings = new CefSettings();
        private static readonly CookieManager cookies = new CookieManager();

        // Pages are fetched by HttpWebRequest, so there is no engine to start: the settings are kept
        // for the requests (UserAgent, Locale).
        public static bool Initialize(CefSettings cefSettings)
        {
            Settings = cefSettings ?? new CefSettings();
            return true;
        }

        // The cookie store is written on every change; nothing is left to close.
        public static void Shutdown()
        {
        }

        // Plain WinForms controls scale with their form.
        public static void EnableHighDPISupport()
        {
        }

        public static ICookieManager GetGlobalCookieManager()
        {
            return cookies;
        }

        internal static CookieManager Cookies => cookies;
    }

    public class CefSettings
    {
        public string CachePath { get; set; }
        public string UserAgent { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public string Locale { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public bool HttpOnly { get; set; }
        public DateTime? Expires { get; set; }
        public DateTime Creation { get; set; }
    }

    public interface ICookieVisitor : IDisposable
    {
        bool Visit(Cookie cookie, int count, int total, ref bool deleteCookie);
    }

    public interface ICookieManager : IDisposable
    {
        Task<bool> DeleteCookiesAsync(string url, string name);
        Task<bool> SetCookieAsync(string url, Cookie cookie);
        bool SetStoragePath(string path, bool persistSessionCookies);
        void SetSupportedSchemes(params string[] schemes);
        bool VisitAllCookies(ICookieVisitor visitor);
    }

    /// <summary>
    /// The cookies of all browsers. Parsing Set-Cookie and choosing what a request sends is left to
    /// System.Net.CookieContainer; this list is what can be listed, deleted and saved.
    /// </summary>
    internal class CookieManager : ICookieManager
    {
        private readonly List<NetCookie> list = new List<NetCookie>();
        private string file;
        private bool persistSession;

        /// <summary>A container holding the live cookies, for one request.</summary>
        internal CookieContainer Container()
        {
            var container = new CookieContainer(10000, 1000, 16384);
            lock (list)
            {
                foreach (var c in list.Where(c => !c.Expired))
                {
                    try { container.Add(c); } catch (CookieException) { }
                }
            }
            return container;
        }

        /// <summary>Takes in what a response set; an expired cookie deletes its namesake.</summary>
        internal void Merge(CookieCollection received)
        {
            if (received.Count == 0) return;
            lock (list)
            {
                foreach (NetCookie c in received) Put(c);
                Save();
            }
        }

        private void Put(NetCookie c)
        {
            list.RemoveAll(o => o.Name == c.Name && o.Path == c.Path
                && string.Equals(o.Domain.TrimStart('.'), c.Domain.TrimStart('.'), StringComparison.OrdinalIgnoreCase));
            if (!c.Expired) list.Add(c);
        }

        public Task<bool> SetCookieAsync(string url, Cookie cookie)
        {
            var c = new NetCookie(cookie.Name, cookie.Value ?? "", string.IsNullOrEmpty(cookie.Path) ? "/" : cookie.Path,
                string.IsNullOrEmpty(cookie.Domain) ? HostOf(url) : cookie.Domain)
            {
                HttpOnly = cookie.HttpOnly,
                Expires = cookie.Expires ?? DateTime.MinValue
            };
            try { new CookieContainer().Add(c); } catch (CookieException) { return Task.FromResult(false); }
            lock (list)
            {
                Put(c);
                Save();
            }
            return Task.FromResult(true);
        }

        /// <summary>Deletes the cookies that would be sent to url (all when url is empty), of that name
        /// (all when name is empty).</summary>
        public Task<bool> DeleteCookiesAsync(string url, string name)
        {
            string host = string.IsNullOrEmpty(url) ? null : HostOf(url);
            lock (list)
            {
                int n = list.RemoveAll(c => (string.IsNullOrEmpty(name) || c.Name == name)
                    && (host == null || host == c.Domain.TrimStart('.').ToLowerInvariant()
                        || host.EndsWith("." + c.Domain.TrimStart('.').ToLowerInvariant())));
                if (n > 0) Save();
            }
            return Task.FromResult(true);
        }

        /// <summary>Keeps the store in the file "Cookies" of that folder: read now, written on each change.</summary>
        public bool SetStoragePath(string path, bool persistSessionCookies)
        {
            lock (list)
            {
                persistSession = persistSessionCookies;
                Directory.CreateDirectory(path);
                file = System.IO.Path.Combine(path, "Cookies");
                if (File.Exists(file))
                {
                    foreach (var line in File.ReadAllLines(file))
                    {
                        var f = line.Split('\t');
                        if (f.Length < 7) continue;
                        long ticks = long.Parse(f[4]);
                        var c = new NetCookie(f[2], Uri.UnescapeDataString(f[3]), f[1], f[0])
                        {
                            Expires = ticks == 0 ? DateTime.MinValue : new DateTime(ticks, DateTimeKind.Utc).ToLocalTime(),
                            HttpOnly = f[5] == "1",
                            Secure = f[6] == "1"
                        };
                        if (!list.Any(o => o.Name == c.Name && o.Path == c.Path && o.Domain == c.Domain)) Put(c);
                    }
                }
                Save();
            }
            return true;
        }

        public void SetSupportedSchemes(params string[] schemes)
        {
        }

        /// <summary>Calls the visitor for each cookie on this thread, deletes those it asks for, then
        /// disposes it. The visitor may set cookies meanwhile.</summary>
        public bool VisitAllCookies(ICookieVisitor visitor)
        {
            List<NetCookie> all;
            lock (list)
            {
                list.RemoveAll(c => c.Expired);
                all = list.ToList();
            }
            for (int i = 0; i < all.Count; i++)
            {
                var c = all[i];
                bool delete = false;
                bool more = visitor.Visit(new Cookie
                {
                    Name = c.Name, Value = c.Value, Domain = c.Domain, Path = c.Path, HttpOnly = c.HttpOnly,
                    Expires = c.Expires == DateTime.MinValue ? (DateTime?)null : c.Expires, Creation = c.TimeStamp
                }, i, all.Count, ref delete);
                if (delete)
                {
                    lock (list)
                    {
                        list.Remove(c);
                        Save();
                    }
                }
                if (!more) break;
            }
            visitor.Dispose();
            return true;
        }

        public void Dispose()
        {
        }

        private void Save()
        {
            if (file == null) return;
            File.WriteAllLines(file, list.Where(c => !c.Expired && (persistSession || c.Expires != DateTime.MinValue))
                .Select(c => string.Join("\t", c.Domain, c.Path, c.Name, Uri.EscapeDataString(c.Value),
                    c.Expires == DateTime.MinValue ? "0" : c.Expires.ToUniversalTime().Ticks.ToString(),
                    c.HttpOnly ? "1" : "0", c.Secure ? "1" : "0")));
        }

        // Lenient: the callers name domains as "http://.portal.example", which Uri does not take.
        private static string HostOf(string url)
        {
            int i = url.IndexOf("://", StringComparison.Ordinal);
            string s = i >= 0 ? url.Substring(i + 3) : url;
            i = s.IndexOfAny(new[] { '/', '?', '#', ':' });
            return (i >= 0 ? s.Substring(0, i) : s).Trim('.').ToLowerInvariant();
        }
    }
}
