/*
 * Runs the launcher's jobs end to end against a local portal. Some tests start ObraRo.exe under
 * mono from a temporary copy of bin, with its own XDG folders and proxy. Their stdout and stderr
 * go into one buffer, which Entered and Answer scan for the trace's ENTER and LEAVE lines. Other
 * tests call the log-in and keep-online code in this process: Pump runs this thread's messages for
 * those forms, while Until only polls. Every folder from Temp is recorded, so Dispose can kill
 * processes whose command line names it, delete it and restore the proxy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using FunClass;
using ICSharpCode.SharpZipLib.Zip;
using ObraRo;
using Xunit;

/// <summary>
/// The launcher's jobs from its start against the portal stand-in (issue 6: jobs 1, 2, 3, 4, 7).
/// Starts and restarts run ObraRo.exe from a copy of bin/ under Mono, with user folders of its own;
/// MONO_ENV_OPTIONS traces methods in it and in every Mono program it starts (update.exe, the
/// restarted launcher), all writing to the same pipe. Log-in and keep-online run in this process.
/// </summary>
public class LauncherJobsTests : IDisposable
{
    /// <summary>
    /// bin sits two folders above the test output folder.
    /// </summary>
    private static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
    private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
    private readonly List<string> temps = new List<string>();

    public void Dispose()
    {
        WebRequest.DefaultWebProxy = proxy;
        foreach (string dir in temps)
        {
            // Reads each process's command line from /proc, so any update.exe or restarted
            // launcher started from the copy is killed too; processes that exit meanwhile or
            // cannot be read throw and are skipped.
            foreach (Process p in Process.GetProcesses())
                try { if (File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains(dir)) p.Kill(); } catch { }
            // Deletion errors are ignored so one locked file does not fail the test.
            try { Directory.Delete(dir, true); } catch { }
        }
    }

    private string Temp()
    {
        // The "N" format gives 32 hex digits without hyphens, keeping each test's folder apart.
        string dir = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        temps.Add(dir);
        return dir;
    }

    /// <summary>A copy of bin/ (in a folder named folder) whose config.ini names the stand-in's patch
    /// server, and user folders for it, which trust the certificates that this process trusts.</summary>
    private sealed class Copy
    {
        public readonly string Dir, Config, Data;
        private readonly int port;
        private readonly StringBuilder output = new StringBuilder();

        public Copy(LauncherJobsTests test, Portal.Server portal, string folder = "bin")
        {
            // One root holds three siblings: the bin copy under the given folder name, config and
            // data.
            string root = test.Temp();
            Dir = Path.Combine(root, folder);
            Config = Path.Combine(root, "config");
            Data = Path.Combine(root, "data");
            Tree(Bin, Dir);
            // ApplicationData maps to the config folder under Mono on Linux, so copying its .mono
            // certificate stores lets the child trust the same certificates once XDG_CONFIG_HOME
            // points at Config.
            Tree(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono"), Path.Combine(Config, ".mono"));
            // Replaces the copied config.ini with a single line, the patch URL passed through
            // FunEncode.EnCdoe.
            File.WriteAllLines(Path.Combine(Dir, "config.ini"), new[] { FunEncode.EnCdoe("http://127.0.0.1:" + portal.Port + "/patch") });
            Directory.CreateDirectory(Path.Combine(Config, "ObraRo"));
            Directory.CreateDirectory(Data);
            port = portal.Port;
        }

        /// <summary>
        /// Creates every folder first, then copies each file by swapping the from prefix:
        /// /x/bin/a/b.dll becomes to + "/a/b.dll". A missing source leaves an empty target, and
        /// File.Copy throws if a target file already exists.
        /// </summary>
        private static void Tree(string from, string to)
        {
            Directory.CreateDirectory(to);
            if (!Directory.Exists(from)) return;
            foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(to + d.Substring(from.Length));
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(f, to + f.Substring(from.Length));
        }

        public string UserIni { get { return Path.Combine(Config, "ObraRo", "user.ini"); } }
        /// <summary>
        /// Locked because the output handlers append from thread-pool threads.
        /// </summary>
        public string Output { get { lock (output) return output.ToString(); } }

        public Process Start(string trace, string link = null)
        {
            // A null link concatenates as empty, so a plain start passes just "ObraRo.exe ".
            var psi = new ProcessStartInfo("mono", "ObraRo.exe " + link) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // MONO_IOMAP=all makes Mono ignore case and backslashes in file paths.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Child mono processes inherit this environment, so update.exe and the restarted
            // launcher are traced into the same output.
            psi.EnvironmentVariables["MONO_ENV_OPTIONS"] = "--trace=" + trace;
            psi.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
            // XDG_CONFIG_HOME and XDG_DATA_HOME redirect the child's application data folders into
            // this copy's own config and data.
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Config;
            psi.EnvironmentVariables["XDG_DATA_HOME"] = Data;
            var p = new Process { StartInfo = psi };
            // Both streams feed one buffer in arrival order; the final null Data appends an empty
            // line.
            p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.Start();
            // Asynchronous reading can only begin after Start, and without it a full pipe could
            // block the child.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>How often the trace entered a method (with that text among its arguments).</summary>
        public int Entered(string method, string argument = "")
        {
            // Counts lines like "ENTER: ObraRo.Login:AutoLoginStart (..." whose argument text
            // contains argument. Since '.' stops at a newline, the match stays on one line, and an
            // empty argument counts every entry.
            return Regex.Matches(Output, @"ENTER: " + Regex.Escape(method) + @" \(.*" + Regex.Escape(argument)).Count;
        }

        /// <summary>Answers the message boxes with Return (each second, until the box is mapped) until
        /// the trace has seen `count` of them closed. With no window manager the keys go to the window
        /// under the pointer: it is put on the screen's middle, where the boxes are.</summary>
        public bool Answer(int count)
        {
            // getdisplaygeometry prints "width height", so 1024 768 puts the pointer at 512 384.
            string[] screen = ObraRoStartTests.Xdotool("getdisplaygeometry").Trim().Split(' ');
            ObraRoStartTests.Xdotool("mousemove " + int.Parse(screen[0]) / 2 + " " + int.Parse(screen[1]) / 2);
            return Until(() =>
            {
                // Counts every MessageBox.Show exit since the process started, so Answer(2) after
                // Answer(1) waits for just one more box.
                if (Regex.Matches(Output, @"LEAVE: System\.Windows\.Forms\.MessageBox:Show ").Count >= count) return true;
                ObraRoStartTests.Xdotool("key Return");
                // Presses Return every 800 ms and gives up after 30 seconds.
                Thread.Sleep(800);
                return false;
            }, 30);
        }

        /// <summary>The running launcher's process id, as it records it for a second start.</summary>
        public int RecordedLauncher()
        {
            // The file may start with a byte order mark, trimmed before parsing.
            return int.Parse(File.ReadAllText(Path.Combine(Config, "UpdateProcess", "UpdateProcess.ini")).Trim('\uFEFF'));
        }
    }

    /// <summary>
    /// Returns false on timeout instead of asserting, so callers can pass the collected output as
    /// the failure message.
    /// </summary>
    private static bool Until(Func<bool> condition, int seconds = 60)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > seconds) return false;
            Thread.Sleep(200);
        }
        return true;
    }

    /// <summary>Runs this thread's window messages until done.</summary>
    private static void Pump(Func<bool> done, string what)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.Elapsed.TotalSeconds < 60)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.True(done(), what);
    }

    private Portal.Server StartPortal(string patches = null)
    {
        // https with the certificate that the other tests trust (GameBrowserTests' folder)
        var portal = Portal.Server.Start(0, new Portal.Settings { Patches = patches, CertDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal-cert-006"), Trust = true });
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + portal.Port, true);
        return portal;
    }

    /// <summary>The session cookies of a log-in on the stand-in's log-in page, as the launcher's browser gets them.</summary>
    private static string LogInElsewhere(bool remember)
    {
        // Goes through the DefaultWebProxy set by StartPortal, so this host name reaches the local
        // portal.
        var request = (HttpWebRequest)WebRequest.Create("http://login.pellarel.example/login");
        request.Method = "POST";
        // Redirects are not followed, so the cookies set by the log-in response itself stay in the
        // container.
        request.AllowAutoRedirect = false;
        request.ContentType = "application/x-www-form-urlencoded";
        request.CookieContainer = new CookieContainer();
        byte[] body = Encoding.UTF8.GetBytes("account=tester01&password=secret01" + (remember ? "&remember=1" : ""));
        using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
        // Returns the "name=value; name=value" header the container would send to the www host.
        using (request.GetResponse()) return request.CookieContainer.GetCookieHeader(new Uri("http://www.pellarel.example/"));
    }

    /// <summary>The launcher's check of a log-in's cookies, which saves a remembered account to userIni.</summary>
    private static bool CheckLogIn(string cookies, string userIni)
    {
        // FileFullPath is static, so it is restored in finally for the other tests.
        string saved = Login.FileFullPath;
        Login.FileFullPath = userIni;
        try { return LoginBrowser.LoginCookieCheck(cookies); }
        finally { Login.FileFullPath = saved; }
    }

    /// <summary>
    /// Each M: entry selects one method for mono's trace; these four give the ENTER and LEAVE lines
    /// the tests count.
    /// </summary>
    private const string Trace = "M:System.Windows.Forms.MessageBox:Show,M:ObraRo.Login:AutoLoginStart,M:ObraRo.BoxForm:ShowBox,M:CefSharp.WinForms.ChromiumWebBrowser:Load";
    private const string LogInPage = "http://login.pellarel.example/login?do=box";

    [Fact]
    public void Job1_StartSavesTheConfigFindsNoNewerVersionAndShowsTheLogInPage()
    {
        using (var portal = StartPortal())
        {
            var copy = new Copy(this, portal);
            using (Process launcher = copy.Start(Trace))
            {
                // The launcher is ready once its browser loads the log-in page.
                Assert.True(Until(() => copy.Entered("CefSharp.WinForms.ChromiumWebBrowser:Load", LogInPage) > 0), copy.Output);
                // One auto log-in start whose arguments include ":0.1]"; after the update in Job4
                // the same place reads ":1.5]".
                Assert.Equal(1, copy.Entered("ObraRo.Login:AutoLoginStart", ":0.1]"));
                // With no newer version, nothing is left in Download.
                Assert.Empty(Directory.EnumerateFiles(Path.Combine(copy.Dir, "Download")));
                // Proxy is null so the file comes straight from the portal; the copy saved under
                // data must match it exactly.
                string config = new WebClient { Proxy = null }.DownloadString("http://127.0.0.1:" + portal.Port + "/patch/config.ini");
                Assert.Equal(config, File.ReadAllText(Path.Combine(copy.Data, "ObraRo", "config")));
                Assert.Equal(0, copy.Entered("System.Windows.Forms.MessageBox:Show"));
                Assert.False(launcher.HasExited);
            }
            // the start's IP lookup (on a thread of its own) with its service unreachable leaves the address unknown
            string lookup = GetAppConfig.GetMyIPURL;
            // Starting and stopping a listener yields a loopback port that refuses connections;
            // GetMyIPAddress must then return without throwing.
            var closed = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            GetAppConfig.GetMyIPURL = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/ip.php";
            closed.Stop();
            try { GetAppConfig.GetMyIPAddress(); }
            finally { GetAppConfig.GetMyIPURL = lookup; }
        }
    }

    [Fact]
    public void Job2_WebLogInOpensTheMainWindowAndAWrongPasswordStaysOnTheLogInPage()
    {
        // These statics are replaced below and restored in finally.
        string userIni = Login.FileFullPath, running = ProcessHeard.AppdateDir, runningFile = ProcessHeard.Processfile;
        // ConfigDoc is private, so reflection points it at this test's config.ini.
        FieldInfo configDoc = typeof(UpdatePatch).GetField("ConfigDoc", BindingFlags.Static | BindingFlags.NonPublic);
        object configFile = configDoc.GetValue(null);
        BoxForm box = null;
        using (var portal = StartPortal())
            try
            {
                string dir = Temp();
                Login.FileFullPath = Path.Combine(dir, "user.ini");
                ProcessHeard.AppdateDir = dir;  // this process is no launcher that later starts should find
                ProcessHeard.Processfile = Path.Combine(dir, "UpdateProcess.ini");
                configDoc.SetValue(null, Path.Combine(dir, "config.ini"));
                File.WriteAllText(Path.Combine(dir, "config.ini"), FunEncode.EnCdoe("http://127.0.0.1:" + portal.Port + "/patch"));
                // With empty url and name, CefSharp deletes every cookie, so no earlier session
                // logs in by itself.
                Cef.GetGlobalCookieManager().DeleteCookiesAsync("", "");
                CefShareCookie.cookieString = null;
                BoxForm.isRuning = false;
                BoxForm.xBrowser = null;  // a main window of an earlier test would be loaded again instead

                box = new BoxForm(new string[0]);
                box.Show();
                // The log-in page as the browser stand-in shows it: its text and the form's fields.
                Func<Control[]> page = () => Login.xBrowser == null || Login.xBrowser.IsDisposed ? new Control[0] : Login.xBrowser.Controls[0].Controls.Cast<Control>().ToArray();
                // The page counts as shown when a label contains the text and a button exists.
                Func<string, bool> shows = text => page().OfType<Label>().Any(l => l.Text.Contains(text)) && page().OfType<Button>().Any();
                Action<string> submit = password =>
                {
                    page().OfType<TextBox>().Single(t => t.Name == "account").Text = "tester01";
                    page().OfType<TextBox>().Single(t => t.Name == "password").Text = password;
                    page().OfType<Button>().Single().PerformClick();
                };
                Pump(() => shows("account"), "the log-in page");
                submit("wrong");
                // After the wrong password the page stays, showing the error text, and the main
                // window has not started.
                Pump(() => shows("帳號或密碼錯誤"), "the log-in page with the error");
                Assert.False(BoxForm.isRuning);

                submit("secret01");
                FieldInfo logo = typeof(RootFormTools).GetField("logoBox", BindingFlags.Static | BindingFlags.NonPublic);
                object blank = typeof(RootFormTools).GetField("u_photo", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                // The main window is ready once it runs, its logo no longer shows the u_photo
                // placeholder, and its page names the user.
                Pump(() => BoxForm.isRuning && ((PictureBox)logo.GetValue(null)).Image != blank && BoxForm.xBrowser.GetSourceAsync().Result.Contains("Tester (10001)"), "the main window");
                Assert.Equal("10001", FunctionPanel.UserId);
                // The shown name adds the site name in brackets after the account.
                Assert.Equal("tester01(Pellarel)", FunctionPanel.UserName);
                Assert.Same(BoxForm.xBrowser, FunPanelControls.rootBrowser);
                Assert.Same(FunPanelControls.rootBrowser, OBJDictionary.GetWebBrowser(FunPanelControls.SelectPage));
                Assert.True(BoxForm.MainForm.Visible);  // maximised is asked; with no window manager Mono reports Normal
                // The log-in form is disposed once the main window opens.
                Assert.True(Login.thisForm.IsDisposed);
            }
            finally
            {
                Login.FileFullPath = userIni;
                ProcessHeard.AppdateDir = running;
                ProcessHeard.Processfile = runningFile;
                configDoc.SetValue(null, configFile);
                if (box != null) box.Dispose();
                if (Login.thisForm != null) Login.thisForm.Dispose();
            }
    }

    [Fact]
    public void Job3_RememberedAccountLogsInByItselfAndLogOutRestartsToTheLogInPage()
    {
        using (var portal = StartPortal())
        {
            var copy = new Copy(this, portal);
            // a remembered account's page cookies: its name and password are not copied into the browser's
            Cef.GetGlobalCookieManager().DeleteCookiesAsync("", "");
            CheckAutoLogin.isAutoLogin = true;
            try { Assert.True(CheckLogIn(LogInElsewhere(remember: true), copy.UserIni)); }
            finally { CheckAutoLogin.isAutoLogin = false; }
            CefShareCookie.cookieString = null;
            // ViewAllCookies fills cookieString from the browser's cookie store.
            CefShareCookie.ViewAllCookies();
            Assert.Contains("skey", CefShareCookie.cookieString);
            Assert.DoesNotContain("obraro_save_password", CefShareCookie.cookieString);
            Assert.Equal("username=tester01 password=secret01 usertype=quick auto=1", new CheckAutoLogin().GetFileLines(copy.UserIni));

            // the portal's log: the auto log-in's password and its tokens go over https
            var log = new StringWriter();
            TextWriter console = Console.Out;
            // Synchronized because the portal writes its log from its own threads; the console is
            // restored in finally and the log echoed to it.
            Console.SetOut(TextWriter.Synchronized(log));
            using (Process launcher = copy.Start(Trace))
            {
                try { Assert.True(Until(() => copy.Entered("ObraRo.BoxForm:ShowBox") == 1), copy.Output); }
                finally
                {
                    Console.SetOut(console);
                    Console.Write(log.ToString());
                }
                Assert.Contains("POST https://login.pellarel.com/widget/login/main&do=login -> 200", log.ToString());
                Assert.Contains("POST https://passport.pellarel.com/index.php?method=login -> 200", log.ToString());
                // The auto log-in goes straight to the main window without loading the log-in
                // page.
                Assert.Equal(0, copy.Entered("CefSharp.WinForms.ChromiumWebBrowser:Load", LogInPage));
                Thread.Sleep(2000);
                // Log-out from the member menu: the member button at the strip's right end, then its second entry.
                string window = ObraRoStartTests.Xdotool("search --onlyvisible --name ^ObraRo$").Trim().Split('\n').Last();
                // Singleline lets .* cross the line break between Position and Geometry in
                // xdotool's output.
                Match g = Regex.Match(ObraRoStartTests.Xdotool("getwindowgeometry " + window), @"Position: (\d+),(\d+).*Geometry: (\d+)x", RegexOptions.Singleline);
                int x = int.Parse(g.Groups[1].Value), y = int.Parse(g.Groups[2].Value), width = int.Parse(g.Groups[3].Value);
                // The member button is 30 pixels left of the right edge and 48 down; its second
                // entry is 100 left and 106 down.
                ObraRoStartTests.Xdotool("mousemove " + (x + width - 30) + " " + (y + 48) + " click 1");
                Thread.Sleep(300);
                ObraRoStartTests.Xdotool("mousemove " + (x + width - 100) + " " + (y + 106) + " click 1");
                // The log-out confirmation text shows up in the traced MessageBox arguments.
                Assert.True(Until(() => copy.Output.Contains("是否確定登出？"), 20), copy.Output);
                Assert.True(copy.Answer(1), copy.Output);

                // Confirming ends this launcher; the restarted one loads the log-in page once, has
                // deleted user.ini and records its own new id.
                Assert.True(launcher.WaitForExit(30000));
                Assert.True(Until(() => copy.Entered("CefSharp.WinForms.ChromiumWebBrowser:Load", LogInPage) == 1), copy.Output);
                Assert.False(File.Exists(copy.UserIni));
                Assert.NotEqual(launcher.Id, copy.RecordedLauncher());
                // Waits so that a late ShowBox would still be counted; the count stays at 1, the
                // first run's entry in the shared output.
                Thread.Sleep(2000);
                Assert.Equal(1, copy.Entered("ObraRo.BoxForm:ShowBox"));
            }
        }
    }

    [Fact]
    public void Job4_NewerVersionIsDownloadedAppliedByUpdateAndTheLauncherStartsAgainAtIt()
    {
        string patches = Temp();
        // The zip's name carries version 1.5, and its single entry patched.txt holds 3 bytes,
        // "1.5".
        using (var zip = new ZipOutputStream(File.Create(Path.Combine(patches, "1.5_obraro.zip"))))
        {
            zip.PutNextEntry(new ZipEntry("patched.txt"));
            zip.Write(Encoding.UTF8.GetBytes("1.5"), 0, 3);
        }
        using (var portal = StartPortal(patches))
        {
            // The space in the folder name reaches update.exe's path arguments.
            var copy = new Copy(this, portal, "Obra Ro");  // update.exe gets paths with a space
            using (Process launcher = copy.Start(Trace))
            {
                Assert.True(Until(() => copy.Output.Contains("已下載新版本，現在啟動更新！")), copy.Output);
                // Answering the first box lets the launcher exit and update.exe take over.
                Assert.True(copy.Answer(1), copy.Output);
                Assert.True(launcher.WaitForExit(30000));
                Assert.True(Until(() => copy.Output.Contains("更新完成！")), copy.Output);
                // Waits for a second box closed in total: update.exe's completion message.
                Assert.True(copy.Answer(2), copy.Output);

                // The restarted launcher starts its auto log-in at version 1.5.
                Assert.True(Until(() => copy.Entered("ObraRo.Login:AutoLoginStart", ":1.5]") == 1), copy.Output);
                Assert.Equal("1.5", File.ReadAllText(Path.Combine(copy.Dir, "patched.txt")));
                Assert.Equal("1.5", File.ReadAllText(Path.Combine(copy.Dir, "version.ini")).Trim('\uFEFF'));
                // The downloaded zip is removed after applying.
                Assert.Empty(Directory.EnumerateFiles(Path.Combine(copy.Dir, "Download")));
                Assert.Equal(1, copy.Entered("System.Windows.Forms.MessageBox:Show", "已下載新版本"));
            }
        }
    }

    [Fact]
    public void Job7_KeepOnlineEndsThisLogInWithTheMessageOnceTheAccountLogsInElsewhere()
    {
        using (var portal = StartPortal())
        {
            // Points keep-online at the portal's online-check page.
            GetAppConfig.KeepOnlineURL = "http://www.pellarel.example/part/updateonline.php";
            Assert.True(CheckLogIn(LogInElsewhere(remember: false), Path.Combine(Temp(), "user.ini")));
            // isStartup is cleared before HttpCookie sets up the session cookies.
            SetHttpCookie.isStartup = false;
            SetHttpCookie.HttpCookie();
            BoxForm.MainForm = new Form();
            // Reading Handle creates the form's window without showing it.
            _ = BoxForm.MainForm.Handle;

            // The message box is closed (not OK'd): OK would restart this test process.
            string message = null;
            // A WinForms timer ticks on this thread during Pump, so it can close each
            // MessageBoxForm and read its private msgbox_text first.
            var watch = new System.Windows.Forms.Timer { Interval = 100 };
            watch.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().FullName.EndsWith("MessageBoxForm")).ToList())
                {
                    message = (string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                    f.Close();
                }
            };
            watch.Start();
            // Every 300 ms instead of every 10 minutes.
            var keepOnline = new TimersDoIt();
            // xInterval is private; 300 ms makes checks run within the waits below.
            typeof(TimersDoIt).GetField("xInterval", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(keepOnline, 300);
            FieldInfo timer = typeof(TimersDoIt).GetField("xtimer", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                keepOnline.TimeerCheckHandle();
                var checks = Stopwatch.StartNew();
                // About five checks run while the session is still valid: no message, and the
                // timer stays enabled.
                Pump(() => checks.ElapsedMilliseconds > 1500, "");
                Assert.Null(message);
                Assert.True(((System.Timers.Timer)timer.GetValue(keepOnline)).Enabled);

                // A second log-in replaces this session, so the next check shows the message and
                // stops the timer.
                LogInElsewhere(remember: false);
                Pump(() => message != null, "the kick-out message");
                Assert.StartsWith("您的帳號在其他電腦或或瀏覽器中登陸", message);
                Assert.False(keepOnline.isOnline);
                Assert.False(((System.Timers.Timer)timer.GetValue(keepOnline)).Enabled);
            }
            finally
            {
                ((System.Timers.Timer)timer.GetValue(keepOnline)).Stop();
                // Disposed so later tests get no stray ticks.
                watch.Dispose();
                BoxForm.MainForm.Dispose();
            }
        }
    }

    /// <summary>Issue 11, job 1: a second start with a funbox:// link exits and the running launcher opens the page in a new tab.</summary>
    [Fact]
    public void SecondStartHandsItsLinkToTheRunningLauncher()
    {
        using (var portal = StartPortal())
        {
            var copy = new Copy(this, portal);
            // The remembered account lets the first start reach the main window by itself.
            Assert.True(CheckLogIn(LogInElsewhere(remember: true), copy.UserIni));
            using (Process launcher = copy.Start(Trace))
            {
                Assert.True(Until(() => copy.Entered("ObraRo.BoxForm:ShowBox") == 1), copy.Output);
                // The second start with the link must exit within 30 seconds.
                using (Process second = copy.Start(Trace, "funbox://www.pellarel.example/game/dzz"))
                    Assert.True(second.WaitForExit(30000));
                // The running launcher loads the link's page while no second main window opens.
                Assert.True(Until(() => copy.Entered("CefSharp.WinForms.ChromiumWebBrowser:Load", "www.pellarel.example/game/dzz") == 1, 30), copy.Output);
                Assert.Equal(1, copy.Entered("ObraRo.BoxForm:ShowBox"));
                Assert.False(launcher.HasExited);
            }
        }
    }

    /// <summary>
    /// A restart (after a kick-out) keeps no old session: the start deletes skey and authcode where
    /// the log-in set them, so without a saved account the log-in page shows, not the main window.
    /// </summary>
    [Fact]
    public void RestartWithTheOldSessionInTheBrowserShowsTheLogInPage()
    {
        using (var portal = StartPortal())
        {
            var copy = new Copy(this, portal);
            // Saves the account so the first start logs in and leaves its session cookies in the
            // copy's browser data.
            Assert.True(CheckLogIn(LogInElsewhere(remember: true), copy.UserIni));
            using (Process first = copy.Start(Trace))
            {
                Assert.True(Until(() => copy.Entered("ObraRo.BoxForm:ShowBox") == 1), copy.Output);
                Thread.Sleep(1000);
                // Killed instead of closed, so nothing of its session is cleared on exit.
                first.Kill();
                first.WaitForExit();
            }
            // With no saved account, only the old cookies could log the second start in.
            File.Delete(copy.UserIni);
            using (Process second = copy.Start(Trace + ",M:ObraRo.LoginBrowser:LoginCookieCheck"))
            {
                // Waits for two LEAVE lines of LoginCookieCheck, the start's cookie checks, before
                // counting.
                Assert.True(Until(() => Regex.Matches(copy.Output, @"LEAVE: ObraRo.LoginBrowser:LoginCookieCheck \(string\)result=").Count >= 2), copy.Output);
                Thread.Sleep(2000);
                Assert.Equal(1, copy.Entered("ObraRo.BoxForm:ShowBox"));
                Assert.Equal(1, copy.Entered("CefSharp.WinForms.ChromiumWebBrowser:Load", LogInPage));
            }
        }
    }
}
