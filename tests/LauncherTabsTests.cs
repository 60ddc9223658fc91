using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using CefSharp.WinForms;
using FunClass;
using ObraRo;
using Xunit;

/// <summary>
/// The launcher's main window after a log-in (issue 6, jobs 5, 6, 8 and 9) against the portal
/// stand-in: in-process through BoxForm.ShowBox, as Login.OpenBox opens it; a restart runs
/// ObraRo.exe as a process.
/// </summary>
public class LauncherTabsTests : IDisposable
{
    private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
    private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
    private BoxForm box;

    public void Dispose()
    {
        WebRequest.DefaultWebProxy = proxy;
        KeyPassHock.Enabled = false;
        BoxForm.isRuning = false;
        BoxForm.xBrowser = null;
        // the tabs' registries: a later main window would find its home tab already open
        foreach (FieldInfo registry in typeof(OBJDictionary).GetFields(BindingFlags.Public | BindingFlags.Static))
            ((IDictionary)registry.GetValue(null)).Clear();
        if (box != null) box.Dispose();
    }

    /// <summary>The stand-in with its https certificate trusted by Mono (the same folder as GameBrowserTests).</summary>
    private static Portal.Settings Trusted()
    {
        return new Portal.Settings { CertDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal-cert-006"), Trust = true };
    }

    private static bool Until(Func<bool> done, int seconds)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.Elapsed.TotalSeconds < seconds)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return done();
    }

    private static void Pump(Func<bool> done, int seconds = 60)
    {
        Assert.True(Until(done, seconds), "timed out");
    }

    /// <summary>The main window as a log-in leaves it: the portal's config read by GetAppConfig,
    /// the account's values, then BoxForm.ShowBox on a BoxForm whose start (the log-in) is skipped.
    /// runIndex is what BoxForm takes from "ObraRo.exe funbox://...".</summary>
    private BoxForm MainWindow(Portal.Server portal, string runIndex = null)
    {
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + portal.Port, true);
        string config = new WebClient { Proxy = null }.DownloadString("http://127.0.0.1:" + portal.Port + "/patch/config.ini");
        GetAppConfig._Config.Clear();
        Directory.CreateDirectory(PublicData.SaveDataDir); // as the start's BCefSetting.Init, before the config is saved
        RootFormTools.DirectorySet(); // as the log-in does: the tabs' icons are saved in its ico folder
        typeof(GetAppConfig).GetMethod("ExcludeDoIt", Hidden).Invoke(new GetAppConfig(), new object[] { config });
        foreach (FieldInfo registry in typeof(OBJDictionary).GetFields(BindingFlags.Public | BindingFlags.Static))
            ((IDictionary)registry.GetValue(null)).Clear();
        BrowserHtml.GetURL.Clear();

        box = (BoxForm)FormatterServices.GetUninitializedObject(typeof(BoxForm));
        typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(box, null);
        typeof(BoxForm).GetField("resize", Hidden).SetValue(box, new ReSize());
        box.Text = PublicData.AppName;
        BoxForm.MainForm = box;
        BoxForm.ThisHwnd = box.Handle;
        BoxForm.procHeard = new ProcessHeard();
        BoxForm.FAchieve = new FunctionAchieve();
        var tools = new RootFormTools();
        typeof(BoxForm).GetField("rootClass", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, tools);
        tools.FormSetting(box);
        BoxForm.TipLabel = tools.GetTipLabel(null);
        box.Controls.Add(BoxForm.TipLabel);

        AppControls.UserId = "10001";
        AppControls.UserName = "tester01";
        AppControls.UserType = "quick";
        AppControls.iCon = null;
        StartPage.RunIndex = runIndex;
        BoxForm.isRuning = false;
        SetHttpCookie.isStartup = false;
        box.Show();
        BoxForm.ShowBox();
        return box;
    }

    private static FunPanel Tab(string title)
    {
        Pump(() => OBJDictionary.AppPageList.Keys.Any(t => t.Text == title && t.WebIco != null));
        return OBJDictionary.AppPageList.Keys.First(t => t.Text == title);
    }

    /// <summary>A user's click on a link of the page that browser shows.</summary>
    private static void ClickLink(ChromiumWebBrowser browser, string text)
    {
        LinkLabel link = null;
        Pump(() => (link = All(browser).OfType<LinkLabel>().FirstOrDefault(l => l.Text == text)) != null);
        typeof(LinkLabel).GetMethod("OnLinkClicked", Hidden).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
    }

    private static System.Collections.Generic.IEnumerable<Control> All(Control c)
    {
        return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
    }

    private static void MouseUp(Control c, Point p)
    {
        typeof(Control).GetMethod("OnMouseUp", Hidden).Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
    }

    private static Point Middle(Rectangle r)
    {
        return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
    }

    /// <summary>Answers the next message box with its button named button; the function given back
    /// waits for that and gives the box's text.</summary>
    private static Func<string> Answer(string button)
    {
        string text = null;
        new Thread(() =>
        {
            Form message = null;
            var watch = Stopwatch.StartNew();
            while (message == null && watch.Elapsed.TotalSeconds < 30)
            {
                Thread.Sleep(200);
                try { message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible); }
                catch (InvalidOperationException) { }
            }
            if (message == null) return;
            string shown = (string)message.GetType().GetField("msgbox_text", Hidden).GetValue(message);
            message.BeginInvoke(new Action(() => All(message).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick()));
            text = shown;
        }) { IsBackground = true }.Start();
        return () => { Pump(() => text != null); return text; };
    }

    [Fact]
    public void GamePagesOpenInTabsWithTheirSubWindowsAndReloadAndCloseWithConfirmation()
    {
        using (var portal = Portal.Server.Start(0, Trusted()))
        {
            MainWindow(portal, "www.pellarel.example/game/dzz");   // ObraRo.exe funbox://www.pellarel.example/game/dzz
            FunPanel home = OBJDictionary.AppPageList.Keys.Single(t => t.isRootPage);
            Tab("遊戲 dzz - Pellarel");

            ClickLink(BoxForm.xBrowser, "遊戲 ro");
            FunPanel ro = Tab("遊戲 ro - Pellarel");
            Assert.Same(ro, FunPanelControls.SelectPage);
            ChromiumWebBrowser page = OBJDictionary.TabToBrowser[ro];

            // gift from the page's link, pay and service from the function strip: the page's sub-window
            ClickLink(page, "點數贈送");
            Pump(() => OBJDictionary.SUBFORM.ContainsKey("http://www.pellarel.example/sub/gift/ro"));
            Pump(() => BrowserHtml.GetURL.ContainsKey((GeckoPanel)page.Parent));
            // two pages saved at once (their inputs give the value before the id): each panel keeps its own page's links
            GeckoPanel one = new GeckoPanel(), two = new GeckoPanel();
            Func<string, string> links = n => string.Concat(new[] { "gift", "pay", "service" }.Select(k => "<input type=\"hidden\" value=\"" + k + n + "\" id=\"obraro_" + k + "\" />"));
            new BrowserHtml().SaveHTML(one, links("1"), page);
            new BrowserHtml().SaveHTML(two, links("2"), page);
            Pump(() => BrowserHtml.GetURL.ContainsKey(one) && BrowserHtml.GetURL.ContainsKey(two));
            Assert.Equal("gift1 pay1 service1", BrowserHtml.GetURL[one]);
            Assert.Equal("gift2 pay2 service2", BrowserHtml.GetURL[two]);

            BoxForm.FPanel.DrawToBitmap(new Bitmap(BoxForm.FPanel.Width, BoxForm.FPanel.Height), BoxForm.FPanel.ClientRectangle);
            // the refresh icon beside the points pill is the pill's button too (the hand cursor)
            Point refresh = Middle((Rectangle)typeof(FunctionPanel).GetField("pointRect", Hidden).GetValue(BoxForm.FPanel));
            typeof(Control).GetMethod("OnMouseMove", Hidden).Invoke(BoxForm.FPanel, new object[] { new MouseEventArgs(MouseButtons.None, 0, refresh.X, refresh.Y, 0) });
            Assert.Equal(Cursors.Hand, BoxForm.FPanel.Cursor);
            foreach (string strip in new[] { "payRect", "csRect" })
                MouseUp(BoxForm.FPanel, Middle((Rectangle)typeof(FunctionPanel).GetField(strip, Hidden).GetValue(BoxForm.FPanel)));
            foreach (string kind in new[] { "gift", "pay", "service" })
                Assert.Same(page.Parent, OBJDictionary.SUBFORM["http://www.pellarel.example/sub/" + kind + "/ro"].Parent);

            // 社群 (the config's facebook= line) opens a window whose browser fills it with the portal's page
            ClickLink(page, "社群");
            Form social = null;
            Pump(() => (social = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Controls.OfType<ChromiumWebBrowser>().Any())) != null);
            ChromiumWebBrowser popup = social.Controls.OfType<ChromiumWebBrowser>().Single();
            Pump(() => All(popup).OfType<Label>().Any(l => l.Text == "www.pellarel.example/popup/ro"));
            Assert.Equal(social.ClientSize, popup.Size);
            social.Close();

            // reload from the tool bar's first button
            int loads = 0;
            page.FrameLoadEnd += (s, e) => loads++;
            MouseUp(FunPanelControls.f2, new Point(15, 10));
            Pump(() => loads > 0);

            // the tab's close box asks first
            ro.DrawToBitmap(new Bitmap(ro.Width, ro.Height), ro.ClientRectangle);
            Point close = new Point(ro.Width - 11, ro.Height / 2);
            Func<string> asked = Answer("No");
            MouseUp(ro, close);
            Assert.Equal("是否確定關閉頁面？", asked());
            Assert.Contains(ro, OBJDictionary.AppPageList.Keys);
            asked = Answer("Yes");
            MouseUp(ro, close);
            asked();
            Assert.DoesNotContain(ro, OBJDictionary.AppPageList.Keys);
            Assert.False(OBJDictionary.TabToBrowser.ContainsKey(ro));
            Assert.NotNull(FunPanelControls.SelectPage);
            Assert.NotSame(ro, FunPanelControls.SelectPage);
            Assert.Contains(home, OBJDictionary.AppPageList.Keys);

            // the member menu's 會員中心 opens the member page, over https, in a tab
            MouseUp(BoxForm.FPanel, Middle((Rectangle)typeof(FunctionPanel).GetField("memberRect", Hidden).GetValue(BoxForm.FPanel)));
            MenuPanel menu = All(box).OfType<MenuPanel>().Single();
            menu.DrawToBitmap(new Bitmap(menu.Width, menu.Height), menu.ClientRectangle);
            MouseUp(menu, Middle((Rectangle)typeof(MenuPanel).GetField("memberRect", Hidden).GetValue(menu)));
            Pump(() => OBJDictionary.TabToBrowser.Values.Any(b => All(b).OfType<Label>().Any(l => l.Text == "www.pellarel.example/member/")));
        }
    }

    [Fact]
    public void AFunboxLinkToAGamesWebVersionOpensThatPageInTheHelpersTab()
    {
        using (var portal = Portal.Server.Start(0))
        {
            MainWindow(portal, "games.example/play_games/play/server/ro/id/1");
            Pump(() => OBJDictionary.TabToIE.Count == 1);
            ApplicationHost helper = OBJDictionary.TabToIE.Values.Single();
            Assert.Contains(" games.example/play_games/play/server/ro/id/1 ", helper.Arguments);
            // (the helper program is not found from here: the test host's base folder has no trailing separator)
        }
    }

    /// <summary>The program that the launcher started with this command line.</summary>
    private static Process Started(string command)
    {
        Process started = null;
        Pump(() => (started = Process.GetProcesses().FirstOrDefault(p => Command(p).Contains(command))) != null);
        return started;
    }

    /// <summary>A key pressed by the user after a click in the page.</summary>
    private static void Key(string key)
    {
        Point at = BoxForm.xBrowser.PointToScreen(new Point(BoxForm.xBrowser.Width / 2, BoxForm.xBrowser.Height / 2));
        ObraRoStartTests.Xdotool("mousemove " + at.X + " " + at.Y + " click 1");
        Until(() => false, 1);
        ObraRoStartTests.Xdotool("key " + key);
    }

    [Fact]
    public void WindowGoesFullScreenAndBackHotKeysWorkAndClosingAsks()
    {
        using (var portal = Portal.Server.Start(0))
        {
            MainWindow(portal);
            GetAppConfig.GetMyIPAddress();
            Pump(() => All(BoxForm.xBrowser).OfType<LinkLabel>().Any());
            // a click on the page's first link opens its tab; the hot keys then work in the page
            LinkLabel first = All(BoxForm.xBrowser).OfType<LinkLabel>().First();
            Point link = first.PointToScreen(new Point(first.Width / 2, first.Height / 2));
            ObraRoStartTests.Xdotool("mousemove " + link.X + " " + link.Y + " click 1");
            ChromiumWebBrowser page = OBJDictionary.TabToBrowser[Tab("遊戲 ro - Pellarel")];
            int loads = 0;
            page.FrameLoadEnd += (s, e) => loads++;
            Control buttons = All(FunPanelControls.RightPanel).OfType<FunClass.browser.ControlsPanel>().Single();
            int barsHeight = BoxForm.FPanel.Height + BoxForm.PagePanel.Height;

            // full screen from its button, F12 back; the hot keys are on once the window has its size
            MouseUp(buttons, new Point(15, 10));
            Assert.True(box.TopMost);
            Assert.Equal(Screen.PrimaryScreen.Bounds.Height + barsHeight, box.MaximumSize.Height);
            Assert.Contains(All(box).OfType<TipPanel>(), tip => tip.Parent == page.Parent);
            box.Size = new Size(1100, 760);
            Key("F12");
            Pump(() => !box.TopMost);
            Assert.Equal(Screen.PrimaryScreen.WorkingArea.Size, box.MaximumSize);
            Key("F9");
            Pump(() => box.TopMost);
            Key("F12");
            Pump(() => !box.TopMost);

            Key("F5");
            Pump(() => loads > 0);
            Key("F6");
            Pump(() => BoxForm.procHeard.mute);
            Key("F3");  // this machine is on the config's internal list
            Pump(() => Application.OpenForms.OfType<DebugBox>().Any());
            Application.OpenForms.OfType<DebugBox>().Single().Close();
            BoxForm.procHeard.AsetRootisMute(false);
            Key("F7");  // to the tray, muted
            Pump(() => !box.Visible);
            Assert.True(BoxForm.procHeard.mute);
            box.Show();

            // closing asks first; No leaves the launcher running
            Func<string> asked = Answer("No");
            MouseUp(buttons, new Point(105, 10));
            Assert.Equal("是 否 確 定 關 閉 程 序？", asked());
            Assert.True(BoxForm.isRuning && !box.IsDisposed);
        }
    }

    [Fact]
    public void ExtraAccountsAreAddedListedAndDeletedAndOneStartsAsGameBrowser()
    {
        string userData = PublicData.UserDataDir, cwd = Environment.CurrentDirectory;
        PublicData.UserDataDir = Path.Combine(Path.GetTempPath(), "obraro-users-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        var settings = Trusted();
        settings.Accounts.Add(new Portal.Account { Name = "tester02", Password = "secret02", Uid = "10002", Nickname = "Second" });
        Process started = null;
        try
        {
            using (var portal = Portal.Server.Start(0, settings))
            {
                MainWindow(portal);
                var users = new MultiUser(box.Handle.ToString());
                // what MLogin and RegForm store after an account's log-in
                MultiUser.AddUser("tester02", FunEncode.EnCdoe("secret02"));
                MultiUser.AddUser("tester03", FunEncode.EnCdoe("secret03"));
                Assert.Equal(new[] { "tester03 可用", "tester02 可用" }, MultiUser.LoopData().Rows.Cast<System.Data.DataRow>().Select(r => r["username"] + " " + r["ps"]));
                // five accounts fill the list; once some are deleted, the list opened again takes new ones
                FieldInfo isAdd = typeof(MultiUser).GetField("isAdd", BindingFlags.NonPublic | BindingFlags.Static);
                string[] more = { "tester03", "tester04", "tester05", "tester06" };
                foreach (string name in more.Skip(1)) MultiUser.AddUser(name, FunEncode.EnCdoe("secret"));
                users = new MultiUser(box.Handle.ToString());
                Assert.False((bool)isAdd.GetValue(null));
                foreach (string name in more) MultiUser.DeleteUser(name);
                Assert.Equal(new[] { "tester02" }, MultiUser.LoopData().Rows.Cast<System.Data.DataRow>().Select(r => (string)r["username"]));
                users = new MultiUser(box.Handle.ToString());
                Assert.True((bool)isAdd.GetValue(null));

                // a start that fails (no GameBrowser.exe in the working folder) leaves the account free
                Environment.CurrentDirectory = PublicData.UserDataDir;
                Assert.Throws<System.ComponentModel.Win32Exception>(() => users.CallBox("tester02"));
                Assert.Equal("可用", MultiUser.LoopData().Rows[0]["ps"]);

                // started from the launcher's folder (bin/), with the launcher's proxy setting
                Environment.CurrentDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin");
                Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + portal.Port);
                users.CallBox("tester02");
                Assert.Equal("使用中", MultiUser.LoopData().Rows[0]["ps"]);
                started = Started("GameBrowser.exe tester02 secret02 " + box.Handle + " ");
                Pump(() => ObraRoStartTests.Xdotool("search --name \"Second \\(10002\\)\"").Trim().Length > 0, 90);

                // its window tells the launcher it opened (issue 11, job 2); the launcher's close asks
                // with the extra windows in mind, and Yes closes them, each telling the launcher it closed
                Pump(() => OBJDictionary.GET_SUBPROGRESS.ContainsKey("tester02"));
                Func<string> asked = Answer("No");
                BoxForm.CloseFormMessage();
                Assert.Equal("如果關閉主程序，其他分身視窗將同步關閉，確定關閉嗎？", asked());
                OBJDictionary.CloseAllSubForm();
                Pump(() => started.HasExited && OBJDictionary.GET_SUBPROGRESS.Count == 0);
                Assert.Equal("可用", MultiUser.LoopData().Rows[0]["ps"]);
            }
        }
        finally
        {
            if (started != null && !started.HasExited) started.Kill();
            Environment.SetEnvironmentVariable("http_proxy", null);
            Environment.CurrentDirectory = cwd;
            PublicData.UserDataDir = userData;
        }
    }

    private static string Command(Process p)
    {
        try { return File.ReadAllText("/proc/" + p.Id + "/cmdline").Replace('\0', ' '); }
        catch (IOException) { return ""; }
    }

    [Fact]
    public void ClearCacheShowsItsSizeThenTheRestartRemovesTheCache()
    {
        string cacheDir = PublicData.CacheDir;
        PublicData.CacheDir = Path.Combine(Path.GetTempPath(), "obraro-cache-" + Guid.NewGuid().ToString("N"));
        string blob = Path.Combine(PublicData.CacheDir, "blob");
        Directory.CreateDirectory(PublicData.CacheDir);
        File.WriteAllBytes(blob, new byte[3 << 20]);
        var form = new CleanCanche(800, 100);
        try
        {
            form.Show();  // its Shown measures the cache
            Pump(() => form.Controls.Find("label1", true).Single().Text == "緩存文件數量 : 3MB");
            var done = new System.ComponentModel.DoWorkEventArgs(null);
            typeof(CleanCanche).GetMethod("DeleteCache", Hidden).Invoke(form, new object[] { null, done });
            Assert.True((bool)done.Result);
            // as the restarted launcher starts; the markers come first, before the flash plug-in
            // that the test host's folder lacks
            try { BCefSetting.Init(); } catch (FileNotFoundException) { }
            Assert.False(File.Exists(blob));
            Assert.False(File.Exists(AppDomain.CurrentDomain.BaseDirectory + "deletecache"));
        }
        finally
        {
            form.Dispose();
            PublicData.CacheDir = cacheDir;
        }
    }
}
