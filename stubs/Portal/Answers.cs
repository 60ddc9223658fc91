// Stand-in for the game portal's servers (see Server.cs): what each address answers, in the formats
// that the launcher's callers parse (001 GetAppConfig, UpdatePatch, CheckUpdate, AutoLogin,
// LoginBrowser, TimersDoIt, BrowserHtml, DownloadAnycs; 006 mLogin, GetConfig; 003 DownloadDetect).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using FunClass;

namespace Portal
{
    public class Account
    {
        public string Name, Password, Uid, Nickname;
        public int NormalPoints, GiftPoints;
    }

    public class Settings
    {
        /// <summary>The sign-in service's accounts; by default one test account.</summary>
        public List<Account> Accounts = new List<Account> { new Account { Name = "tester01", Password = "secret01", Uid = "10001", Nickname = "Tester", NormalPoints = 120, GiftPoints = 30 } };
        /// <summary>Folder of &lt;version&gt;_&lt;name&gt;.zip that the patch server offers; null offers none.</summary>
        public string Patches;
        /// <summary>The download list for 003 (lines url,fileName,destPath,yyyyMMdd; $PORTAL stands for
        /// http://127.0.0.1:port), its zips beside it; null serves an empty list.</summary>
        public string Downloads;
        /// <summary>Folder of the https certificate (portal.pem, portal.pfx), made when missing.</summary>
        public string CertDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal-cert");
        /// <summary>Add a newly made certificate to Mono's user trust store (cert-sync --user).</summary>
        public bool Trust;
        /// <summary>The games that the portal home lists.</summary>
        public string[] Games = { "ro", "dzz", "star" };

        /// <summary>--port N, --accounts FILE (lines: name password uid nickname [normal_points gift_points]), --patches DIR,
        /// --downloads FILE, --cert DIR, --trust, --games a,b,c</summary>
        public static Settings Parse(string[] args, out int port)
        {
            var s = new Settings();
            port = 8089;
            for (int i = 0; i < args.Length; i++)
            {
                string next = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": port = int.Parse(next); i++; break;
                    case "--patches": s.Patches = next; i++; break;
                    case "--downloads": s.Downloads = next; i++; break;
                    case "--cert": s.CertDir = next; i++; break;
                    case "--games": s.Games = next.Split(','); i++; break;
                    case "--trust": s.Trust = true; break;
                    case "--accounts":
                        s.Accounts = File.ReadAllLines(next).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
                            .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                            .Select(f => new Account { Name = f[0], Password = f[1], Uid = f[2], Nickname = f.Length > 3 ? f[3] : f[0],
                                NormalPoints = f.Length > 5 ? int.Parse(f[4]) : 0, GiftPoints = f.Length > 5 ? int.Parse(f[5]) : 0 }).ToList();
                        i++; break;
                    default: throw new ArgumentException("unknown argument " + args[i]);
                }
            }
            return s;
        }
    }

    public class Answers
    {
        private const string Www = "http://www.pellarel.example", BoxLoading = "http://login.pellarel.example/?do=box_loading";
        private readonly Settings settings;
        private readonly string self;
        private readonly object gate = new object();
        private readonly Dictionary<string, string[]> sessions = new Dictionary<string, string[]>(); // skey -> account, authcode
        private readonly Dictionary<string, string> latest = new Dictionary<string, string>();       // account -> its latest skey
        private readonly Dictionary<string, string[]> otps = new Dictionary<string, string[]>();     // otp -> account, signmsg

        public Answers(Settings settings, int port)
        {
            this.settings = settings;
            self = "http://127.0.0.1:" + port;
        }

        public Response Handle(Request r)
        {
            string host = r.Host ?? "", path = r.Path;
            if (path.EndsWith("/config.ini")) return Response.Text(Config(), "text/plain; charset=utf-8");
            if (path.StartsWith("/fgc/boxupdate/data/download/")) return DownloadList(path.Substring(path.LastIndexOf('/') + 1), r);
            if (path.EndsWith("/index.ini")) return Response.Text(PatchIndex(), "text/plain; charset=utf-8");
            if (path.StartsWith("/patch/") && path.EndsWith(".zip")) return PatchZip(path, r);
            if (path == "/ip.php") return Response.Text(r.Remote.ToString(), "text/plain");
            if (host == "login.pellarel.com" && path == "/widget/login/main&do=login") return SignIn(Form(r));
            if (host == "passport.pellarel.com" && path == "/index.php" && r.Method == "POST") return Passport(Form(r));
            if (host == "login.pellarel.example" && path == "/login") return WebLogin(r);
            if (path == "/part/updateonline.php") return Response.Text(Online(Cookies(r)) ? "true" : "false", "text/plain");
            if (host == "service.example" && path == "/funservice/user/points") return Points(SignedIn(r));
            if (host == "www.pellarel.example" && path == "/count/download") return Response.Text("ok", "text/plain");
            if (path.StartsWith("/avatar/")) return Png(Picture(64, path, Nick(path)));
            if (path.StartsWith("/icons/")) return Png(Picture(16, path, Path.GetFileNameWithoutExtension(path)));
            if (host.EndsWith(".example") || host.EndsWith("pellarel.com")) return Page(r);
            return Response.Text("<html><head><title>Not found</title></head><body>" + Html(host + path) + " is not served here</body></html>", status: 404);
        }

        // ---- patch server ----

        /// <summary>key=value lines as GetAppConfig.ExcludeDoIt reads them; internal= is this machine's
        /// addresses, one a line, encoded with FunEncode (GetAppConfig decodes it with desDecrypt).</summary>
        private string Config()
        {
            var ips = new List<string> { "127.0.0.1" };
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                foreach (var a in nic.GetIPProperties().UnicastAddresses)
                    if (a.Address.AddressFamily == AddressFamily.InterNetwork && !ips.Contains(a.Address.ToString())) ips.Add(a.Address.ToString());
            return "# Portal stand-in\n" +
                   "index=" + Www + "/\n" +
                   "login=http://login.pellarel.example/login?do=box&url=" + Uri.EscapeDataString(BoxLoading) + "\n" +
                   "online=" + Www + "/part/updateonline.php\n" +
                   "ip=http://www.gamehub.example/ip.php\n" +
                   "internal=" + FunEncode.EnCdoe(string.Join("\n", ips)) + "\n" +
                   "facebook=www.pellarel.example/popup/\n" +
                   "exclude=www.pellarel.example/sub/\n" +
                   "ieconfig=games.example/play_games/\n";
        }

        private IEnumerable<string[]> Versions()
        {
            if (settings.Patches == null || !Directory.Exists(settings.Patches)) return new string[0][];
            return Directory.GetFiles(settings.Patches, "*_*.zip").Select(Path.GetFileName)
                .Select(f => new[] { f.Substring(0, f.IndexOf('_')), f.Substring(f.IndexOf('_') + 1) })
                .OrderBy(v => double.Parse(v[0], System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>"ver=&lt;version&gt;,url=&lt;zip&gt;;" a line for each zip offered, as UpdatePatch.AddDownloadList reads it.</summary>
        private string PatchIndex()
        {
            return string.Concat(Versions().Select(v => "ver=" + v[0] + ",url=" + self + "/patch/" + v[0] + "/" + v[1] + ";\n"));
        }

        private Response PatchZip(string path, Request r)
        {
            var parts = path.Split('/'); // "", "patch", version, name
            var v = Versions().FirstOrDefault(x => parts.Length == 4 && x[0] == parts[2] && x[1] == parts[3]);
            return v == null ? NotFound(path) : FileAnswer(Path.Combine(settings.Patches, v[0] + "_" + v[1]), r);
        }

        private Response DownloadList(string name, Request r)
        {
            string dir = settings.Downloads == null ? null : Path.GetDirectoryName(Path.GetFullPath(settings.Downloads));
            if (name == "index.ini")
                return Response.Text(settings.Downloads == null ? "" : File.ReadAllText(settings.Downloads).Replace("$PORTAL", self), "text/plain; charset=utf-8");
            if (dir == null || name.Contains("..") || !File.Exists(Path.Combine(dir, name))) return NotFound(name);
            return FileAnswer(Path.Combine(dir, name), r);
        }

        /// <summary>The file with its Content-Length, or from the byte that a Range: bytes=N- header asks for (206).</summary>
        private static Response FileAnswer(string file, Request r)
        {
            var bytes = File.ReadAllBytes(file);
            var resp = new Response { Type = "application/zip", Body = bytes };
            string range = r.Header("Range");
            long from;
            if (range != null && range.StartsWith("bytes=") && long.TryParse(range.Substring(6).TrimEnd('-'), out from) && from < bytes.Length)
            {
                resp.Status = 206;
                resp.Body = bytes.Skip((int)from).ToArray();
                resp.Headers["Content-Range"] = "bytes " + from + "-" + (bytes.Length - 1) + "/" + bytes.Length;
            }
            return resp;
        }

        // ---- sign-in service ----

        private Account Find(string name, string password, string type)
        {
            return settings.Accounts.FirstOrDefault(a => (a.Name == name || (type == "uid" && a.Uid == name)) && a.Password == password);
        }

        /// <summary>The first post of the auto log-in (001 AutoLogin, 006 mLogin): a known account and
        /// password get a form with the otp and signmsg inputs; anything else gets the alert page that
        /// 006 mLogin.GetErrorMessage reads, and no otp.</summary>
        private Response SignIn(NameValueCollection form)
        {
            var account = Find(form["username"], form["password"], form["login_type"]);
            if (account == null)
                return Response.Text("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"><script language=\"javascript\">alert(\"帳號或密碼錯誤\");</script><script language=\"javascript\">history.go(-1);</script>");
            string otp = Token(16), signmsg = Token(16);
            lock (gate) otps[otp] = new[] { account.Name, signmsg };
            return Response.Text("<html><body><form method='post' action='https://passport.pellarel.com/index.php?method=login'>\n" +
                                 "<input type='hidden' name='otp' value='" + otp + "'>\n" +
                                 "<input type='hidden' name='signmsg' value='" + signmsg + "'>\n</form></body></html>");
        }

        /// <summary>The second post: a pending otp with its signmsg becomes the session cookies (for .pellarel.com).</summary>
        private Response Passport(NameValueCollection form)
        {
            string[] pending;
            lock (gate)
            {
                if (form["otp"] == null || !otps.TryGetValue(form["otp"], out pending) || pending[1] != form["signmsg"])
                    return Response.Text("<html><body>登入失敗</body></html>");
                otps.Remove(form["otp"]);
            }
            var resp = Response.Text("<html><body>OK</body></html>");
            SetSession(resp, settings.Accounts.First(a => a.Name == pending[0]), ".pellarel.com", null);
            return resp;
        }

        /// <summary>The web log-in page (LoginURL): a plain form; a known account and password set the
        /// session cookies for .pellarel.example and go on to the url argument (box_loading); a wrong one
        /// shows the form again with the error.</summary>
        private Response WebLogin(Request r)
        {
            var form = r.Method == "POST" ? Form(r) : HttpUtility.ParseQueryString(r.Query);
            string next = form["url"] ?? BoxLoading, error = "";
            if (r.Method == "POST")
            {
                var account = Find(form["account"], form["password"], null);
                if (account != null)
                {
                    var resp = new Response { Status = 302, Location = next };
                    SetSession(resp, account, ".pellarel.example", form["remember"] == "1", form["password"]);
                    return resp;
                }
                error = "<p class=\"error\">帳號或密碼錯誤</p>\n";
            }
            return Response.Text("<html><head><meta charset=\"utf-8\"><title>Pellarel 登入</title></head><body>\n<h1>Pellarel 登入</h1>\n" + error +
                                 "<form method=\"post\" action=\"http://login.pellarel.example/login\">\n<input type=\"hidden\" name=\"url\" value=\"" + Html(next) + "\">\n" +
                                 "<p>帳號 <input type=\"text\" name=\"account\"></p>\n<p>密碼 <input type=\"password\" name=\"password\"></p>\n" +
                                 "<p><input type=\"checkbox\" name=\"remember\" value=\"1\"> 記住我</p>\n<p><input type=\"submit\" value=\"登入\"></p>\n</form>\n</body></html>");
        }

        /// <summary>A new skey and authcode for the account (now its latest, which ends its older log-ins'
        /// keep-online), and the pellarel_* and obraro_* cookies that LoginCookieCheck reads.</summary>
        private void SetSession(Response resp, Account account, string domain, bool? remember, string password = null)
        {
            string skey = Token(16), authcode = Token(8);
            lock (gate)
            {
                sessions[skey] = new[] { account.Name, authcode };
                latest[account.Name] = skey;
            }
            var cookies = new List<string[]>
            {
                new[] { "skey", skey }, new[] { "authcode", authcode }, new[] { "pellarel_uid", account.Uid },
                new[] { "pellarel_username", account.Name }, new[] { "pellarel_nickname", account.Nickname },
                new[] { "pellarel_icon", Www + "/avatar/" + account.Uid + ".png" }, new[] { "pellarel_login_type", "quick" },
            };
            if (remember != null) cookies.Add(new[] { "obraro_autologin", remember == true ? "1" : "0" });
            if (remember == true) cookies.AddRange(new[] { new[] { "obraro_save_username", account.Name }, new[] { "obraro_save_password", password } });
            foreach (var c in cookies) resp.Cookies.Add(c[0] + "=" + Uri.EscapeDataString(c[1]) + "; Domain=" + domain + "; Path=/");
        }

        /// <summary>Keep-online: the skey and authcode sent are the account's latest log-in.</summary>
        private bool Online(Dictionary<string, string> cookies)
        {
            string skey, authcode;
            string[] session;
            lock (gate)
                return cookies.TryGetValue("skey", out skey) && cookies.TryGetValue("authcode", out authcode) &&
                       sessions.TryGetValue(skey, out session) && session[1] == authcode && latest[session[0]] == skey;
        }

        private Account SignedIn(Request r)
        {
            string skey;
            string[] session;
            lock (gate)
                if (Cookies(r).TryGetValue("skey", out skey) && sessions.TryGetValue(skey, out session))
                    return settings.Accounts.First(a => a.Name == session[0]);
            return null;
        }

        /// <summary>The signed-in account's points as JSON, as 001 FunctionPanel.DocumentCompleted reads them.</summary>
        private static Response Points(Account account)
        {
            if (account == null) return Response.Text("{\"error\":\"not signed in\"}", "application/json", 403);
            return Response.Text("{\"normal_points\":" + account.NormalPoints + ",\"gift_points\":" + account.GiftPoints + "}", "application/json");
        }

        private string Nick(string path)
        {
            var a = settings.Accounts.FirstOrDefault(x => x.Uid == Path.GetFileNameWithoutExtension(path));
            return a == null ? "?" : a.Nickname;
        }

        // ---- portal pages ----

        /// <summary>Portal pages: a title, an image/x-icon link, the obraro_gift/pay/service inputs that
        /// BrowserHtml reads and links that open new windows (target="_blank"), routed by the config's
        /// lines: /sub/ to the sub-window (exclude=), /popup/ to a window (facebook=),
        /// games.example/play_games/ to the app host (ieconfig=), the rest to a tab.</summary>
        private Response Page(Request r)
        {
            var parts = r.Path.Trim('/').Split('/');
            string key, title;
            var links = new List<string[]>();
            var user = SignedIn(r);
            if (r.Host == "login.pellarel.example")
            {
                key = "login";
                title = "Pellarel 登入中";
            }
            else if (r.Host == "www.pellarel.example" && (r.Path == "/" || r.Path == "/index.php"))
            {
                key = "home";
                title = "Pellarel 遊戲平台";
                links.AddRange(settings.Games.Select(g => new[] { Www + "/game/" + g, "遊戲 " + g }));
            }
            else if (r.Host == "www.pellarel.example" && parts[0] == "game" && parts.Length == 2)
            {
                key = parts[1];
                title = "遊戲 " + key + " - Pellarel";
                links.Add(new[] { Www + "/play/" + key, "開始遊戲" });
                links.Add(new[] { Www + "/sub/gift/" + key, "點數贈送" });
                links.Add(new[] { Www + "/sub/pay/" + key, "點數購買" });
                links.Add(new[] { Www + "/sub/service/" + key, "客服" });
                links.Add(new[] { Www + "/popup/" + key, "社群" });
                links.Add(new[] { "http://games.example/play_games/play/server/" + key + "/id/1", "網頁版" });
            }
            else
            {
                key = parts[parts.Length - 1].Length > 0 ? parts[parts.Length - 1] : r.Host.Split('.')[0];
                title = r.Host + r.Path;
            }
            var body = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + Html(title) + "</title>\n");
            body.Append("<link rel=\"icon\" type=\"image/x-icon\" href=\"" + Www + "/icons/" + Uri.EscapeDataString(key) + ".png\">\n</head><body>\n");
            body.Append("<h1>" + Html(title) + "</h1>\n");
            body.Append(user == null ? "<p>未登入</p>\n" : "<p>" + Html(user.Nickname) + " (" + Html(user.Uid) + ")</p>\n");
            body.Append("<ul>\n" + string.Concat(links.Select(l => "<li><a href=\"" + l[0] + "\" target=\"_blank\">" + Html(l[1]) + "</a></li>\n")) + "</ul>\n");
            foreach (var kind in new[] { "gift", "pay", "service" })
                body.Append("<input type=\"hidden\" id=\"obraro_" + kind + "\" value=\"" + Www + "/sub/" + kind + "/" + Uri.EscapeDataString(key) + "\">\n");
            body.Append("</body></html>");
            return Response.Text(body.ToString());
        }

        /// <summary>A small picture made for the name: a colour from its hash and its first letter.</summary>
        private static byte[] Picture(int size, string seed, string text)
        {
            var hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(seed));
            using (var bmp = new Bitmap(size, size))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, size * 0.5f, GraphicsUnit.Pixel))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.FromArgb(hash[0], hash[1], hash[2]));
                var letter = text.Length > 0 ? text.Substring(0, 1).ToUpperInvariant() : "?";
                var sz = g.MeasureString(letter, font);
                g.DrawString(letter, font, Brushes.White, (size - sz.Width) / 2, (size - sz.Height) / 2);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        // ---- helpers ----

        private static Response Png(byte[] png) { return new Response { Type = "image/png", Body = png }; }
        private static Response NotFound(string what) { return Response.Text(Html(what) + " not found", "text/plain; charset=utf-8", 404); }
        private static string Html(string s) { return HttpUtility.HtmlEncode(s); }
        private static NameValueCollection Form(Request r) { return HttpUtility.ParseQueryString(Encoding.UTF8.GetString(r.Body)); }

        private static Dictionary<string, string> Cookies(Request r)
        {
            var d = new Dictionary<string, string>();
            foreach (var c in (r.Header("Cookie") ?? "").Split(';'))
                if (c.IndexOf('=') > 0) d[c.Substring(0, c.IndexOf('=')).Trim()] = c.Substring(c.IndexOf('=') + 1).Trim();
            return d;
        }

        private static string Token(int bytes)
        {
            var b = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            return string.Concat(b.Select(x => x.ToString("x2")));
        }
    }
}
