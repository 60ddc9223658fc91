/*
 * Drives the game browser window and its helpers inside the test process. Tests point the
 * process-wide web proxy at a local portal server and set the static config and session fields the
 * window reads. They then pump WinForms messages until the window or its browser reaches the
 * expected state. The fields capture the default proxy and PublicData.FunBrowserName when xUnit
 * builds each test's instance, and Dispose puts them back. Window statics and the OBJDictionary
 * maps are shared by all tests, so MainWindowParts replaces them before each helper test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using FunClass;
using GameBrowser;
using Xunit;
using Window = GameBrowser.GameBrowser;

/// <summary>006 GameBrowser, one window per extra account, through its own classes.</summary>
public class GameBrowserTests : IDisposable
{
    /// <summary>
    /// Captured before StartPortal changes it, so Dispose can undo the change.
    /// </summary>
    private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
    private readonly string funBrowser = PublicData.FunBrowserName;

    public void Dispose()
    {
        // WebRequest.DefaultWebProxy is process-wide; left alone, later tests would route through
        // a portal that has already stopped.
        WebRequest.DefaultWebProxy = proxy;
        PublicData.FunBrowserName = funBrowser;
    }

    /// <summary>The window of 006 with the launcher's WM_COPYDATA delivered to it.</summary>
    private class LauncherWindow : Window
    {
        public void Deliver(int command, string text)
        {
            // cbData is the Encoding.Default byte count and no terminating zero is added, so the
            // receiver must rely on cbData.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(text);
            CopyDataStruct data = new CopyDataStruct { dwData = IntPtr.Zero, cbData = bytes.Length, lpData = Marshal.AllocHGlobal(bytes.Length) };
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.Copy(bytes, 0, data.lpData, bytes.Length);
            // fDeleteOld is false because lParam is freshly allocated memory with nothing to
            // release.
            Marshal.StructureToPtr(data, lParam, false);
            // wParam carries the command number; calling WndProc directly runs the handler
            // synchronously, so its effects are visible when Deliver returns.
            Message m = Message.Create(Handle, 0x4A, (IntPtr)command, lParam);
            WndProc(ref m);
        }
    }

    /// <summary>The portal stand-in, reached through the proxy setting as a run's http_proxy does;
    /// its https certificate is made for the run and trusted by Mono.</summary>
    private static Portal.Server StartPortal()
    {
        // Port 0 lets the server choose a free port, read back through portal.Port.
        Portal.Server portal = Portal.Server.Start(0, new Portal.Settings { CertDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal-cert-006"), Trust = true });
        // The second argument bypasses the proxy for local addresses.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + portal.Port, true);
        return portal;
    }

    private static void Pump(Func<bool> done)
    {
        // DoEvents lets the form and browser callbacks run on this thread while the 60-second
        // deadline runs.
        DateTime end = DateTime.Now.AddSeconds(60);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(20);
        }
        // Checks once more after the loop, so a condition met on the last pass still succeeds.
        Assert.True(done(), "timed out");
    }

    /// <summary>The statics the window's helpers read, on a plain form.</summary>
    private static BoxAchieve MainWindowParts()
    {
        // The window helpers read these statics, so each call gives them fresh controls: a
        // 1280x720 form with its panels.
        Window.MainForm = new Form { Size = new Size(1280, 720) };
        Window.MainWebPanel = new Panel { Size = new Size(1280, 640) };
        Window.FPanel = new Panel { Size = new Size(1280, 25) };
        Window.HeardPanel = new Panel { Size = new Size(1280, 30) };
        // Cleared so sub-forms from earlier tests cannot satisfy this test's assertions.
        OBJDictionary.SUBFORM.Clear();
        OBJDictionary.GET_SUBFORM.Clear();
        BrowserHtml.GetURL.Clear();
        return new BoxAchieve();
    }

    [Fact]
    public async Task AccountLogsInAndTheWindowShowsThePortalHomeUntilTheLauncherClosesIt()
    {
        using (StartPortal())
        {
            GetConfig._Config.Clear();
            // Newline-separated key=value lines: index gives the home page, ieconfig the address
            // prefix routed to the IE host.
            GetConfig.ExcludeDoIt("index=http://www.pellarel.example/\nieconfig=games.example/play_games/\n");
            BCefSetting.username = "tester01";
            BCefSetting.password = "secret01";
            BCefSetting.userType = "quick";
            BCefSetting.RootParenthWnd = "0";
            Window.Skeyname = "skey";
            Window.AuthCodename = "authcode";
            // Cleared so the Pump below waits for this window's browser, not one left by another
            // test.
            Window.xbrowser = null;

            // Session keys in base64 keep their '=' padding when handed on.
            Assert.True(LoginSetting.LoginCookieCheck("skey=c2tleQ==; authcode=YXV0aA="));
            // Only the text after the first '=' is taken, so "skey=c2tleQ==" yields "c2tleQ=="
            // with its padding intact.
            Assert.Equal("c2tleQ==", SetHttpCookie.LoginSkey);
            Assert.Equal("YXV0aA=", SetHttpCookie.LoginAuthCode);

            LauncherWindow window = new LauncherWindow();
            window.Show();
            Pump(() => Window.xbrowser != null && window.Text.Contains("Pellarel"));

            // Id and name come from the home page the portal serves for this account.
            Assert.Equal("10001", FunctionPanel.UserId);
            Assert.Equal("tester01", FunctionPanel.UserName);
            Assert.Contains("Tester (10001)", await Window.xbrowser.GetSourceAsync());

            // Each address for the IE host (ieconfig=) goes to an app host and blanks the page.
            PublicData.FunBrowserName = "true";
            foreach (string game in new[] { "ro", "dzz" })
            {
                // Counted before each load, because each ieconfig address must add exactly one
                // control to MainWebPanel and leave the page source empty.
                int controls = Window.MainWebPanel.Controls.Count;
                Window.xbrowser.Load("http://games.example/play_games/play/server/" + game + "/id/1");
                Pump(() => Window.MainWebPanel.Controls.Count == controls + 1 && Window.xbrowser.GetSourceAsync().Result == "");
            }
            // Command 8 with text "1" must close the window; IsDisposed can be checked at once
            // because Deliver is synchronous.
            window.Deliver(8, "1");
            Assert.True(window.IsDisposed);
        }
    }

    [Fact]
    public void WrongPasswordGetsTheSignInServicesMessage()
    {
        using (StartPortal())
        {
            Window.Skeyname = "skey";
            Window.AuthCodename = "authcode";
            mLogin.userName = "tester01";
            mLogin.passWord = "wrong";
            mLogin.userType = "quick";
            // The portal rejects the password, so the log-in ends with isAutoSuccess 2 and the
            // portal's error text in ErrorMess.
            new mLogin().AutoLoginDo();
            Assert.Equal(2, mLogin.isAutoSuccess);
            Assert.Equal("帳號或密碼錯誤", mLogin.ErrorMess);
        }
    }

    [Fact]
    public void PagesRouteByTheConfigLines()
    {
        GetConfig._Config.Clear();
        GetConfig.ExcludeDoIt("# routing\nfacebook=www.pellarel.example/popup/\nexclude=www.pellarel.example/sub/\nieconfig=games.example/play_games/\n");
        // The facebook prefix gives 1, exclude gives 2 and ieconfig gives 5; an address under none
        // of them gives 3.
        Assert.Equal(1, BoxLifespanHandler.IsOpenWindowsType("http://www.pellarel.example/popup/1"));
        Assert.Equal(2, BoxLifespanHandler.IsOpenWindowsType("http://www.pellarel.example/sub/gift/home"));
        Assert.Equal(5, BoxLifespanHandler.IsOpenWindowsType("http://games.example/play_games/ro"));
        Assert.Equal(3, BoxLifespanHandler.IsOpenWindowsType("http://www.pellarel.example/game/ro"));
    }

    [Fact]
    public void GiftPayAndServiceOpenTheSubWindow()
    {
        BoxAchieve achieve = MainWindowParts();
        // Per the assertions, 6 opens the gift page and 8 the point page, each stored as a SubForm
        // keyed by its URL, while 7 adds the service page to MainWebPanel.
        achieve.OpenSubForm(6);
        achieve.OpenSubForm(8);
        achieve.OpenSubForm(7);
        Assert.IsType<SubForm>(OBJDictionary.SUBFORM[PublicData.RootGiftUrl]);
        Assert.IsType<SubForm>(OBJDictionary.SUBFORM[PublicData.RootPointUrl]);
        Assert.True(Window.MainWebPanel.Controls.Contains(OBJDictionary.SUBFORM[PublicData.RootServiceUrl]));
    }

    [Fact]
    public void MemberMenuOpensTheMemberPage()
    {
        MainWindowParts().ShowMenuPanel();
        // The menu is the first control on the freshly made panel.
        MenuPanel menu = (MenuPanel)Window.MainWebPanel.Controls[0];
        menu.DrawToBitmap(new Bitmap(menu.Width, menu.Height), new Rectangle(Point.Empty, menu.Size));
        // OnMouseUp is protected, so reflection raises it; a left click at (20,12) must open the
        // member page.
        typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(menu, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 20, 12, 0) });
        Assert.True(Window.MainWebPanel.Controls.Contains(OBJDictionary.SUBFORM[PublicData.RootMemberUrl]));
    }

    [Fact]
    public void F9AndF12GoFullScreenAndBack()
    {
        BoxAchieve achieve = MainWindowParts();
        // F9 makes the form TopMost; F12 clears it and caps MaximumSize at the primary screen's
        // working area.
        achieve.KeyFollow("F9");
        Assert.True(Window.MainForm.TopMost);
        achieve.KeyFollow("F12");
        Assert.False(Window.MainForm.TopMost);
        Assert.Equal(Screen.PrimaryScreen.WorkingArea.Size, Window.MainForm.MaximumSize);
    }
}
