// Stand-in for CefSharp.WinForms (the embedded Chromium browser, a renderer that is not rebuilt here):
// it shows pages plainly. Pages are fetched over HTTP/HTTPS with HttpWebRequest (the machine's proxy,
// the global cookie store); no script runs. The control shows the title, the text, the links and the
// forms' text, password and check-box fields with a button that submits the form. As the engine's
// control, it fills its parent and keeps the focus: its inner controls pass the focus to it, what is
// typed goes to the page's field last clicked, and a loaded page leaves it focused.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private readonly object sync = new object();
        private readonly Host browser;
        private readonly MainFrame frame = new MainFrame();
        private readonly List<string> history = new List<string>();
        private readonly FlowLayoutPanel view;
        private string pending;
        private string address;
        private volatile string source = "";
        private volatile bool loading;
        private int generation;
        private bool closed;
        private Field field;

        public ChromiumWebBrowser(string address)
        {
            pending = address;
            browser = new Host(this);
            Dock = DockStyle.Fill;
            view = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            view.MouseDown += PassFocus;
            view.ControlAdded += (s, e) => { e.Control.GotFocus += PassFocus; e.Control.MouseDown += PassFocus; };
            Controls.Add(view);
            // CefSharp sets IsBrowserInitialized only after Chromium has created its browser, once
            // the window exists. Here it is true as soon as the constructor runs.
            IsBrowserInitialized = true;
        }

        /// <summary>A click in the page leaves the focus with this control; typing goes to the field clicked.</summary>
        private void PassFocus(object sender, EventArgs e)
        {
            field = sender as Field;
            BeginInvoke(new Action(() => Focus()));
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return field != null || base.IsInputKey(keyData);
        }

        protected override void WndProc(ref Message m)
        {
            // WM_KEYDOWN, WM_KEYUP and WM_CHAR
            if (field != null && !field.IsDisposed && m.Msg >= 0x100 && m.Msg <= 0x102) field.Type(ref m);
            else base.WndProc(ref m);
        }

        private class Field : TextBox
        {
            internal void Type(ref Message m) { WndProc(ref m); }
        }

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<TitleChangedEventArgs> TitleChanged;

        public ILifeSpanHandler LifeSpanHandler { get; set; }
        /// <summary>
        /// These three handlers are stored but never called here, because no script runs, no
        /// context menu opens and requests go out unasked. CefSharp consults each of them.
        /// </summary>
        public IJsDialogHandler JsDialogHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public bool IsBrowserInitialized { get; }
        public bool IsLoading => loading;
        internal string Source => source;

        public IBrowser GetBrowser()
        {
            return browser;
        }

        // No script runs on a plain page, so nothing can call the object.
        public void RegisterJsObject(string name, object objectToBind, BindingOptions options = null)
        {
        }

        /// <summary>Loads url; before the control has a window, as the engine does, the load waits for it.</summary>
        public void Load(string url)
        {
            lock (sync)
            {
                if (!IsHandleCreated)
                {
                    pending = url;
                    return;
                }
            }
            Navigate(url, null, null, true);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            string url;
            lock (sync)
            {
                url = pending;
                pending = null;
            }
            if (url != null) Navigate(url, null, null, true);
        }

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }

        private void Close()
        {
            lock (sync)
            {
                closed = true;
                generation++;
                loading = false;
                pending = null;
            }
        }

        private bool Current(int gen)
        {
            lock (sync) return gen == generation;
        }

        /// <summary>Starts a load on a thread of its own; a later load makes this one fall silent.</summary>
        private void Navigate(string url, string method, string body, bool remember)
        {
            int gen;
            lock (sync)
            {
                if (closed) return;
                gen = ++generation;
                loading = true;
            }
            new Thread(() => Run(gen, url, method, body, remember)) { IsBackground = true }.Start();
        }

        private void Run(int gen, string url, string method, string body, bool remember)
        {
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(browser));
            if (!Current(gen)) return;
            FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs(browser, url));
            if (!Current(gen)) return;
            string html, final;
            try
            {
                html = Fetch(url, method, body, out final);
            }
            catch (Exception)
            {
                if (!Current(gen)) return;
                // Each failure is reported as CefErrorCode.Failed, whereas CefSharp gives the
                // specific network error, such as a name that does not resolve.
                LoadError?.Invoke(this, new LoadErrorEventArgs(frame, url, CefErrorCode.Failed));  // a fetch that fails
                Finish(gen);
                return;
            }
            lock (sync)
            {
                if (gen != generation) return;
                source = html;
                address = final;
                if (remember) history.Add(final);
            }
            var title = Regex.Match(html, @"<title[^>]*>(.*?)</title\s*>", Opts);
            string text = title.Success ? TextOf(title.Groups[1].Value) : "";
            if (text.Length == 0) text = final;
            AddressChanged?.Invoke(this, new AddressChangedEventArgs(final));
            if (!Current(gen)) return;
            TitleChanged?.Invoke(this, new TitleChangedEventArgs(text));
            if (!Current(gen)) return;
            try
            {
                BeginInvoke(new Action(() => { if (Current(gen)) Render(html, final, text); }));
            }
            catch (InvalidOperationException)
            {
                // the window is gone
            }
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(frame));
            Finish(gen);
        }

        private void Finish(int gen)
        {
            lock (sync)
            {
                if (gen != generation) return;
                loading = false;
            }
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(browser));
        }

        /// <summary>Fetches url, following redirects one by one so that each hop's cookies are kept.</summary>
        private static string Fetch(string url, string method, string body, out string final)
        {
            final = url;
            if (url == "about:blank") return "";
            // An address without a scheme gets http://, as the engine's LoadURL does.
            var uri = Uri.TryCreate(url, UriKind.Absolute, out Uri given) ? given : new Uri("http://" + url);
            // Schemes other than HTTP and HTTPS, such as file: or data:, which Chromium loads,
            // throw here and end as a load error. Only about:blank gives an empty page.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) throw new NotSupportedException(url);
            for (int hop = 0; ; hop++)
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.AllowAutoRedirect = false;
                request.Method = method ?? "GET";
                request.CookieContainer = Cef.Cookies.Container();
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.Accept = "text/html,application/xhtml+xml,*/*";
                if (!string.IsNullOrEmpty(Cef.Settings.UserAgent)) request.UserAgent = Cef.Settings.UserAgent;
                if (!string.IsNullOrEmpty(Cef.Settings.Locale)) request.Headers[HttpRequestHeader.AcceptLanguage] = Cef.Settings.Locale;
                if (body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = data.Length;
                    using (var s = request.GetRequestStream()) s.Write(data, 0, data.Length);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse)
                {
                    response = (HttpWebResponse)e.Response;  // an error page is still a page
                }
                using (response)
                {
                    Cef.Cookies.Merge(response.Cookies);
                    int code = (int)response.StatusCode;
                    string location = response.Headers[HttpResponseHeader.Location];
                    // Chromium fails a load with a too-many-redirects error after 20 redirects.
                    // Here the redirect response met after 20 hops is shown as the page itself.
                    if ((code == 301 || code == 302 || code == 303 || code == 307 || code == 308) && !string.IsNullOrEmpty(location) && hop < 20)
                    {
                        uri = new Uri(uri, location);
                        if (code == 303 || (code < 303 && request.Method == "POST"))
                        {
                            method = null;
                            body = null;
                        }
                        continue;
                    }
                    final = uri.AbsoluteUri;
                    // The charset comes only from the Content-Type header, else UTF-8, also for a
                    // name the platform does not know. A meta charset in the page, which Chromium
                    // honours, is not read.
                    var charset = Regex.Match(response.ContentType ?? "", @"charset\s*=\s*""?([\w.:-]+)", RegexOptions.IgnoreCase);
                    Encoding encoding = Encoding.UTF8;
                    try { if (charset.Success) encoding = Encoding.GetEncoding(charset.Groups[1].Value); } catch (ArgumentException) { }
                    using (var reader = new StreamReader(response.GetResponseStream(), encoding)) return reader.ReadToEnd();
                }
            }
        }

        internal void Back()
        {
            string url;
            lock (sync)
            {
                if (history.Count < 2) return;
                history.RemoveAt(history.Count - 1);
                url = history[history.Count - 1];
            }
            Navigate(url, null, null, false);
        }

        internal void Again()
        {
            string url;
            lock (sync) url = address;
            if (url != null) Navigate(url, null, null, false);
        }

        // ---- the plain display (UI thread) ----

        private void Render(string html, string pageUrl, string title)
        {
            // A caller may have resized this control while its layout was suspended (Login's
            // SuspendLayout/ResumeLayout(false)): the page view is fitted first.
            PerformLayout();
            view.SuspendLayout();
            field = null;
            while (view.Controls.Count > 0) view.Controls[0].Dispose();
            int width = Math.Max(200, view.ClientSize.Width - 30);
            view.Controls.Add(new Label { Text = title, AutoSize = true, MaximumSize = new Size(width, 0), Font = new Font(Font.FontFamily, Font.Size + 2, FontStyle.Bold) });
            string text = TextOf(Regex.Replace(html, @"<(head|script|style|form|a)\b.*?</\1\s*>", " ", Opts));
            if (text.Length > 0) view.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(width, 0) });
            var page = new Uri(pageUrl);
            foreach (Match m in Regex.Matches(html, @"<a\b([^>]*)>(.*?)</a\s*>", Opts)) AddLink(page, Attrs(m.Groups[1].Value), TextOf(m.Groups[2].Value));
            foreach (Match m in Regex.Matches(html, @"<form\b([^>]*)>(.*?)</form\s*>", Opts)) AddForm(page, Attrs(m.Groups[1].Value), m.Groups[2].Value);
            view.ResumeLayout();
            if (CanFocus && FindForm()?.ContainsFocus == true) Focus();
        }

        /// <summary>A link loads in place; one for another window goes to LifeSpanHandler.OnBeforePopup.</summary>
        private void AddLink(Uri page, Dictionary<string, string> a, string text)
        {
            a.TryGetValue("href", out string href);
            a.TryGetValue("target", out string target);
            if (string.IsNullOrEmpty(href) || href.StartsWith("#") || href.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase)) return;
            if (!Uri.TryCreate(page, href, out Uri uri)) return;
            string url = uri.AbsoluteUri;
            var link = new LinkLabel { Text = text.Length > 0 ? text : url, AutoSize = true };
            link.LinkClicked += (s, e) =>
            {
                var handler = LifeSpanHandler;
                // Without a LifeSpanHandler, a link meant for another window loads in place, where
                // CefSharp would open a popup window.
                if (target == null || target == "_self" || target == "_top" || target == "_parent" || handler == null)
                {
                    Load(url);
                    return;
                }
                // The engine asks the handler off the UI thread; the launcher's handlers marshal themselves.
                new Thread(() =>
                {
                    bool noJavascriptAccess = false;
                    var info = new PopupInfo();
                    // The return value and newBrowser are dropped, so no window opens here even
                    // when the handler returns false, which in CefSharp lets the popup open. The
                    // disposition is always a foreground tab and the user gesture always true.
                    handler.OnBeforePopup(this, browser, frame, url, target == "_blank" ? "" : target, WindowOpenDisposition.NewForegroundTab,
                        true, info, info, info, ref noJavascriptAccess, out IWebBrowser newBrowser);
                }) { IsBackground = true }.Start();
            };
            view.Controls.Add(link);
        }

        /// <summary>Text, password and check-box inputs as controls; hidden inputs go along; each submit
        /// button (or one added) sends the form urlencoded to its action by GET or POST.</summary>
        private void AddForm(Uri page, Dictionary<string, string> a, string inner)
        {
            a.TryGetValue("action", out string action);
            a.TryGetValue("method", out string method);
            bool post = string.Equals(method, "post", StringComparison.OrdinalIgnoreCase);
            var fields = new List<KeyValuePair<string, Func<string>>>();
            var buttons = new List<Button>();
            Action<string, string> submit = (buttonName, buttonValue) =>
            {
                var pairs = fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value())).Where(p => p.Value != null).ToList();
                if (buttonName != null) pairs.Add(new KeyValuePair<string, string>(buttonName, buttonValue ?? ""));
                string data = string.Join("&", pairs.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value)));
                if (!Uri.TryCreate(page, action ?? "", out Uri target)) return;
                if (post) Navigate(target.AbsoluteUri, "POST", data, true);
                else Navigate(new UriBuilder(target) { Query = data }.Uri.AbsoluteUri, null, null, true);
            };
            Func<string, string, string, Button> button = (text, name, value) =>
            {
                var b = new Button { Text = text, AutoSize = true };
                b.Click += (s, e) => submit(name, value);
                buttons.Add(b);
                return b;
            };
            foreach (Match m in Regex.Matches(inner, @"<input\b([^>]*)>|<button\b([^>]*)>(.*?)</button\s*>", Opts))
            {
                bool isInput = m.Groups[1].Success;
                var f = Attrs(isInput ? m.Groups[1].Value : m.Groups[2].Value);
                f.TryGetValue("name", out string name);
                f.TryGetValue("type", out string type);
                f.TryGetValue("value", out string value);
                type = (type ?? (isInput ? "text" : "submit")).ToLowerInvariant();
                if (!isInput)
                {
                    if (type == "submit") view.Controls.Add(button(TextOf(m.Groups[3].Value), name, value));
                }
                else if (type == "hidden")
                {
                    if (name != null) fields.Add(new KeyValuePair<string, Func<string>>(name, () => value ?? ""));
                }
                else if (type == "submit" || type == "image")
                {
                    view.Controls.Add(button(value ?? "Submit", name, value));
                }
                else if (type == "checkbox")
                {
                    var box = new CheckBox { Text = name, AutoSize = true, Checked = f.ContainsKey("checked") };
                    view.Controls.Add(box);
                    if (name != null) fields.Add(new KeyValuePair<string, Func<string>>(name, () => box.Checked ? value ?? "on" : null));
                }
                else if (type != "button" && type != "reset" && type != "file" && type != "radio")
                {
                    f.TryGetValue("placeholder", out string caption);
                    view.Controls.Add(new Label { Text = caption ?? name ?? "", AutoSize = true });
                    var box = new Field { Name = name ?? "", Text = value ?? "", Width = 300, UseSystemPasswordChar = type == "password" };
                    view.Controls.Add(box);
                    if (name != null) fields.Add(new KeyValuePair<string, Func<string>>(name, () => box.Text));
                }
            }
            // A form without a submit button gets one added, which Chromium would not show.
            if (buttons.Count == 0) view.Controls.Add(button("Submit", null, null));
        }

        private static Dictionary<string, string> Attrs(string text)
        {
            var d = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(text, @"([\w:-]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?"))
            {
                string key = m.Groups[1].Value.ToLowerInvariant();
                if (!d.ContainsKey(key)) d[key] = WebUtility.HtmlDecode(m.Groups[2].Value + m.Groups[3].Value + m.Groups[4].Value);
            }
            return d;
        }

        private static string TextOf(string html)
        {
            string s = Regex.Replace(html, @"<(script|style)\b.*?</\1\s*>", " ", Opts);
            s = Regex.Replace(s, @"\s+", " ");
            s = Regex.Replace(s, @"<br\s*/?>|</(p|div|h\d|li|tr|table|ul|ol|title)\s*>", "\n", RegexOptions.IgnoreCase);
            s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", " "));
            return string.Join("\n", s.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0));
        }

        private class Host : IBrowser
        {
            private readonly ChromiumWebBrowser owner;
            public Host(ChromiumWebBrowser owner) { this.owner = owner; }
            public bool IsLoading => owner.IsLoading;
            public void GoBack() => owner.Back();
            /// <summary>
            /// forceClose is ignored and the control stays on screen. Closing only stops loads and
            /// refuses new ones, where CefSharp destroys the browser.
            /// </summary>
            public void CloseBrowser(bool forceClose) => owner.Close();
            /// <summary>
            /// ignoreCache has no effect because nothing is cached here, so each reload is a fresh
            /// GET of the current address. In CefSharp the flag bypasses the cache.
            /// </summary>
            public void Reload(bool ignoreCache = false) => owner.Again();
            public void Dispose() { }
        }

        private class MainFrame : IFrame
        {
            public bool IsMain => true;
            public void Dispose() { }
        }

        // What a link asks for: no size (int.MinValue, as the launcher's handlers expect), no features.
        private class PopupInfo : IWindowInfo, IPopupFeatures, IBrowserSettings
        {
            public int X { get; set; }
            public int Y { get; set; }
            public int Width { get; set; } = int.MinValue;
            public int Height { get; set; } = int.MinValue;
        }
    }
}
