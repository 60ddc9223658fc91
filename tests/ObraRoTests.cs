/*
 * Starts ObraRo.exe under Mono from a fresh copy of bin/ whose config.ini each test writes, and
 * reads what the launcher did from Mono's trace output. CopyOfBin builds the folder, Run starts
 * the process and collects both output streams into one buffer, and Saw polls that buffer through
 * Until. Each start test first runs ForgetRunningCopy, so the new process is not treated as a
 * second copy. A second class drives single launcher classes in-process through reflection.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FunClass;
using ObraRo;
using Xunit;

/// <summary>
/// ObraRo.exe's start, run under Mono from a copy of bin/. Its message boxes are seen through
/// Mono's trace of MessageBox.Show and answered with xdotool (Return).
/// </summary>
public class ObraRoStartTests
{
    private static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

    private static string CopyOfBin(params string[] configLines)
    {
        // A new GUID folder per call, so no two runs share files or a config.
        string dir = Path.Combine(Path.GetTempPath(), "obraro-" + Guid.NewGuid().ToString("N"));
        // Folders are made first so File.Copy has its targets; a relative path comes from cutting
        // the Bin prefix, e.g. "/x/bin/plugins" becomes dir + "/plugins".
        foreach (string d in Directory.GetDirectories(Bin, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir + d.Substring(Bin.Length));
        // GetDirectories does not list Bin itself, so the root is made here for the case of a bin/
        // with no subfolders.
        Directory.CreateDirectory(dir);
        foreach (string f in Directory.GetFiles(Bin, "*", SearchOption.AllDirectories))
            File.Copy(f, dir + f.Substring(Bin.Length));
        // Overwrites the copied config.ini, one given string per line.
        File.WriteAllLines(Path.Combine(dir, "config.ini"), configLines);
        return dir;
    }

    private sealed class Run : IDisposable
    {
        private readonly StringBuilder output = new StringBuilder();
        public readonly Process Process;

        public Run(string dir, string args = "", string proxy = null)
        {
            // The trace prints each call to MessageBox.Show and Login.AutoLoginStart, with the
            // box's text, which is what Saw looks for.
            var psi = new ProcessStartInfo("mono", "--trace=M:System.Windows.Forms.MessageBox:Show,M:ObraRo.Login:AutoLoginStart ObraRo.exe " + args)
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // Makes Mono tolerate differences in case and in path separators.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (proxy != null) psi.EnvironmentVariables["http_proxy"] = proxy;
            Process = new Process { StartInfo = psi };
            // Both events arrive on other threads, so every append and read of the buffer takes
            // the same lock.
            Process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            Process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            Process.Start();
            // Asynchronous reads can only begin after Start.
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public bool Saw(string text, int seconds = 60)
        {
            return Until(() => Output.Contains(text), seconds);
        }

        public void Dispose()
        {
            // The process may exit between the check and Kill; the exception from that race is
            // dropped.
            try { if (!Process.HasExited) Process.Kill(); } catch { }
        }
    }

    /// <summary>
    /// Does not pump window messages; the condition runs at least once, so a true result is seen
    /// even with zero seconds.
    /// </summary>
    private static bool Until(Func<bool> condition, int seconds)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > seconds) return false;
            Thread.Sleep(200);
        }
        return true;
    }

    /// <summary>Runs xdotool and gives what it printed (the launcher tests use it too).</summary>
    internal static string Xdotool(string args)
    {
        var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        // All of its output is read before waiting for the exit.
        string text = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return text;
    }

    /// <summary>A first copy starts only when no running copy is recorded.</summary>
    private static void ForgetRunningCopy()
    {
        // File.Delete does not throw when no copy is recorded.
        File.Delete(ProcessHeard.Processfile);
    }

    [Fact]
    public void StartShowsTheLoginWindowAfterTheConfigIsFetched()
    {
        ForgetRunningCopy();
        using (var portal = Portal.Server.Start(0))
        using (var run = new Run(CopyOfBin(FunEncode.EnCdoe("http://127.0.0.1:" + portal.Port + "/patch")), proxy: "http://127.0.0.1:" + portal.Port))
        {
            // The trace of AutoLoginStart shows the config was read and the log-in began.
            Assert.True(run.Saw("ObraRo.Login:AutoLoginStart"), run.Output);
            Assert.True(Until(() => Xdotool("search --name ^Login$").Trim().Length > 0, 30));
            Assert.False(run.Process.HasExited);
            Assert.DoesNotContain("獲取配置失敗", run.Output);
        }
    }

    [Fact]
    public void StartWithNoServerShowsConfigFailureAndCloses()
    {
        ForgetRunningCopy();
        // Port 0 lets the system pick a free port; stopping the listener right away leaves nothing
        // listening there, so the fetch is refused.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        using (var run = new Run(CopyOfBin(FunEncode.EnCdoe("http://127.0.0.1:" + port + "/patch"))))
        {
            Assert.True(run.Saw("獲取配置失敗！"), run.Output);
            // Gives the box time to appear and take focus before Return is sent.
            Thread.Sleep(1000);
            Xdotool("key Return");
            Assert.True(run.Process.WaitForExit(20000));
        }
    }

    [Fact]
    public void StartWithNoAddressInConfigShowsConfigError()
    {
        ForgetRunningCopy();
        // A comment line only: the config holds no encoded address.
        using (var run = new Run(CopyOfBin("# no address")))
        {
            Assert.True(run.Saw("配置文件錯誤！"), run.Output);
        }
    }
}

/// <summary>The slips mended in 001, seen through its own classes.</summary>
public class ObraRoSlipTests
{
    private const int WM_NCHITTEST = 0x0084;

    private static int HitTest(Form form, Point client)
    {
        Point screen = form.PointToScreen(client);
        // lParam holds the screen point, Y in the high 16 bits and X in the low 16; client (200,
        // 10) on a borderless form at (100, 100) becomes (300, 110), i.e. (110 << 16) | 300 =
        // 7209260.
        Message m = Message.Create(form.Handle, WM_NCHITTEST, IntPtr.Zero, (IntPtr)((screen.Y << 16) | (screen.X & 0xFFFF)));
        object[] args = { m };
        // Message is a struct taken by ref, so the result is read back from the array the
        // reflected call writes into.
        form.GetType().GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        return (int)((Message)args[0]).Result;
    }

    [Fact]
    public void BorderlessWindowsDragByTheTop32PixelsOnly()
    {
        // BoxForm's constructor starts the whole launcher; the hit test needs only the form.
        var box = (BoxForm)FormatterServices.GetUninitializedObject(typeof(BoxForm));
        // Only Form's constructor runs, giving a usable handle; BoxForm's own field values are
        // left unset except resize.
        typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(box, null);
        typeof(BoxForm).GetField("resize", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(box, new ReSize());
        var sub = new SubForm("about:blank", 800, 600) { TopLevel = true };
        foreach (Form form in new Form[] { box, sub })
        {
            form.FormBorderStyle = FormBorderStyle.None;
            form.Bounds = new Rectangle(100, 100, 400, 300);
            // y = 10 is inside the top 32 pixels; y = 150 is below them.
            Assert.Equal(2, HitTest(form, new Point(200, 10)));   // HTCAPTION
            Assert.Equal(1, HitTest(form, new Point(200, 150)));  // HTCLIENT
        }
    }

    [Fact]
    public void AddWebBrowserTwiceForATabKeepsTheNewHost()
    {
        // Prepares the web panel that AddWebBrowser works with.
        AppControls.AddWebPanel();
        var tab = new FunPanel();
        var first = new ApplicationHost { File = "true" };
        var second = new ApplicationHost { File = "true" };
        AppControls.AddWebBrowser(tab, "", first, new GeckoPanel());
        AppControls.AddWebBrowser(tab, "", second, new GeckoPanel());
        // Both registries must point at the second host and at the tab in each direction.
        Assert.Same(second, OBJDictionary.TabToIE[tab]);
        Assert.Same(tab, OBJDictionary.IEToTab[second]);
    }

    [Fact]
    public void MemberMenuFollowsTheWindowWidth()
    {
        BoxForm.MainForm = new Form { Width = 1000 };
        BoxForm.AppWebPanel = new Panel();
        BoxForm.PagePanel = new xPanel();
        new FunctionAchieve().ShowMenuPanel();
        BoxForm.MainForm.Width = 1200;
        // The menu's X is expected at the new width minus 124: 1200 - 124 = 1076.
        FunctionAchieve.ReSize();
        Assert.Equal(1200 - 124, BoxForm.AppWebPanel.Controls.OfType<MenuPanel>().Single().Location.X);
    }

    [Fact]
    public void CleanCacheReportsItsResultAndLeavesTheMarkerInTheProgramFolder()
    {
        // The marker path is built from the program folder, not the working folder.
        string marker = AppDomain.CurrentDomain.BaseDirectory + "deletecache";
        string elsewhere = Path.Combine(Path.GetTempPath(), "obraro-cwd-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(elsewhere);
        string cwd = Environment.CurrentDirectory;
        var form = new CleanCanche(800, 100);
        MethodInfo work = typeof(CleanCanche).GetMethod("DeleteCache", BindingFlags.Instance | BindingFlags.NonPublic);
        try
        {
            // The working folder is moved elsewhere to show that the marker does not follow it.
            Environment.CurrentDirectory = elsewhere;
            var done = new DoWorkEventArgs(null);
            work.Invoke(form, new object[] { null, done });
            Assert.True((bool)done.Result);
            // The marker's content, decrypted, reads "1".
            Assert.Equal("1", FunEncode.desDecrypt(File.ReadAllText(marker)));
            Assert.False(File.Exists(Path.Combine(elsewhere, "deletecache")));

            File.Delete(marker);
            // A folder at the marker's path makes the write fail, so the work reports false.
            Directory.CreateDirectory(marker);  // the marker cannot be written
            var failed = new DoWorkEventArgs(null);
            work.Invoke(form, new object[] { null, failed });
            Assert.False((bool)failed.Result);
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            // Cleanup covers both shapes the marker may have been left in.
            if (Directory.Exists(marker)) Directory.Delete(marker);
            File.Delete(marker);
        }
    }
}
