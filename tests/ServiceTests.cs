/*
 * Integration tests that run the box service's background parts for real. One starts
 * BoxService.exe under mono-service and checks that a text sent over a WebSocket on local port
 * 8181 is echoed to two connected clients. The other creates the non-public DownloadDetect type by
 * reflection, shortens its timer, and points it at a loopback HTTP server that Serve runs on a
 * background thread. Serve records each request target in a shared list, which the test polls
 * under a lock through Until. The proxy and server must be set up before start is invoked, and
 * cleanup stops the timer before undoing them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

public class ServiceTests
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    static readonly Type Detect = typeof(BoxService.FunService).Assembly.GetType("BoxService.DownloadDetect");

    [Fact]
    public void EchoesToEveryClientUnderMonoService()
    {
        // mono-service makes -d: the service's base folder (without a trailing '/'), so a temp one.
        string tmp = Path.Combine(Path.GetTempPath(), "box-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tmp + "/run");
        var psi = new ProcessStartInfo("mono-service", "--no-daemon -l:" + tmp + "/lock -d:" + tmp + "/run " + Path.Combine(Bin, "BoxService.exe")) { UseShellExecute = false };
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process service = Process.Start(psi))
            try
            {
                // Both clients connect before the send, so b is already open when the echo goes
                // out; Connect retries while the service is still starting.
                ClientWebSocket a = Connect(), b = Connect();
                Send(a, "hello");
                Assert.Equal("Echo: hello", Receive(a));
                Assert.Equal("Echo: hello", Receive(b));
            }
            finally
            {
                if (!service.HasExited) service.Kill();
                Directory.Delete(tmp, true);
            }
    }

    // DownloadDetect as FunService.OnStart starts it, ticking every 300 ms instead of 30 minutes; the
    // list host reaches the test's server through the proxy setting, the list's zips directly. Three
    // packages of one file name from one host, to targets of which the first exists already; a longer
    // copy of that name is left over from before.
    [Fact]
    public void DownloadsListedZipOnceAndSkipsExpired()
    {
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        // Port 0 lets the system pick a free port; the random name keeps files from clashing with
        // earlier runs.
        string site = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port, name = Guid.NewGuid().ToString("N");
        string dest = Path.Combine(Bin, "dest-" + name), expired = Path.Combine(Bin, "expired-" + name);
        // Entry fields are host, zip name, target folder and a date; this one's date is long past,
        // so the test expects it never fetched.
        string list = site + ",expired-" + name + ".zip," + expired + ",20000101\n";
        // Each host gets its own path segment, so the package Serve builds for it names a distinct
        // URL, e.g. "/2/<name>.zip".
        for (int i = 1; i <= 3; i++) list += site + "/" + i + "," + name + ".zip," + dest + i + ",20991231\n";
        Directory.CreateDirectory(dest + 1);
        // The leftover copy holds 40 GUIDs, 1280 characters, far longer than any served package
        // text.
        File.WriteAllBytes(Bin + name + ".zip", Package(string.Concat(Enumerable.Range(0, 40).Select(i => Guid.NewGuid().ToString("N")))));
        var hits = new List<string>();
        new Thread(() => Serve(server, hits, list)) { IsBackground = true }.Start();
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy(site);
        // The true argument allows the non-public constructor.
        object detect = Activator.CreateInstance(Detect, true);
        Detect.GetField("xInterval", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(detect, 300);
        string localFile = (string)Detect.GetField("LocalFile").GetValue(null);
        // Locked because Serve adds to hits from its own thread.
        Func<string, int> count = end => { lock (hits) return hits.Count(h => h.EndsWith(end)); };
        try
        {
            Detect.GetMethod("start").Invoke(detect, null);
            Until(() => File.Exists(dest + "3/pack/readme.txt"));
            // Counts taken once the last package is unpacked; waiting for two more list fetches
            // covers at least one further full tick.
            int lists = count("/index.ini"), zips = count("/" + name + ".zip");
            Until(() => count("/index.ini") >= lists + 2);
            // Host path and file name are joined with no separator, e.g. site + "/1" + name +
            // ".zip".
            Assert.Equal(new[] { 1, 2, 3 }.Select(i => site + "/" + i + name + ".zip"), File.ReadAllLines(localFile));
            for (int i = 1; i <= 3; i++)
            {
                Assert.Equal("/" + i + "/" + name + ".zip", File.ReadAllText(dest + i + "/pack/readme.txt"));
                Assert.True(File.Exists(dest + i + "/top.txt"));
            }
            // No zip was fetched again on the later ticks.
            Assert.Equal(zips, count("/" + name + ".zip"));
            Assert.Equal(0, count("/expired-" + name + ".zip"));
            Assert.False(Directory.Exists(expired));
        }
        finally
        {
            ((System.Timers.Timer)Detect.GetField("xtimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(detect)).Stop();
            Thread.Sleep(1000); // a tick in flight ends
            WebRequest.DefaultWebProxy = proxy;
            server.Stop();
            for (int i = 1; i <= 3; i++)
                if (Directory.Exists(dest + i)) Directory.Delete(dest + i, true);
            File.Delete(Bin + name + ".zip"); // where FunDownload puts it
            // DownloadDetect's own download folder goes too.
            Directory.Delete((string)Detect.GetField("DownloadFileDir").GetValue(null), true);
        }
    }

    // Answers each request with the list (any .../index.ini, asked through the proxy with the full URL)
    // or a package naming what was asked, and remembers what was asked.
    static void Serve(TcpListener server, List<string> hits, string list)
    {
        while (true)
        {
            TcpClient client;
            try { client = server.AcceptTcpClient(); }
            catch (SocketException) { return; } // the listener was stopped
            using (client)
            using (NetworkStream stream = client.GetStream())
                try
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // The request line is "METHOD target VERSION"; through the proxy the target is
                    // a full URL, hence EndsWith below.
                    string target = reader.ReadLine().Split(' ')[1];
                    // Skips headers up to the blank line; a closed connection makes ReadLine
                    // return null, which throws into the catch.
                    while (reader.ReadLine().Length > 0) { }
                    lock (hits) hits.Add(target);
                    byte[] body = target.EndsWith("/index.ini") ? Encoding.UTF8.GetBytes(list) : Package(target);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
                catch (Exception) { } // a client that went away
        }
    }

    // A zip holding pack/readme.txt (the text) and top.txt beside the folder.
    static byte[] Package(string text)
    {
        var zip = new MemoryStream();
        using (var z = new ZipOutputStream(zip))
        {
            z.PutNextEntry(new ZipEntry("pack/readme.txt"));
            z.Write(Encoding.UTF8.GetBytes(text), 0, text.Length);
            z.PutNextEntry(new ZipEntry("top.txt"));
        }
        return zip.ToArray();
    }

    static void Until(Func<bool> done)
    {
        // Checks up to 300 times, 100 ms apart (about 30 s), then asserts once more so a timeout
        // fails the test.
        for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    static ClientWebSocket Connect()
    {
        // Up to 151 attempts 200 ms apart; on the last one the filter is false and the failure
        // propagates.
        for (int i = 0; ; i++)
        {
            var ws = new ClientWebSocket();
            try { ws.ConnectAsync(new Uri("ws://127.0.0.1:8181"), CancellationToken.None).Wait(); return ws; }
            catch (AggregateException) when (i < 150) { Thread.Sleep(200); }
        }
    }

    static void Send(ClientWebSocket ws, string message)
    {
        ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
    }

    static string Receive(ClientWebSocket ws)
    {
        var buffer = new byte[1024];
        var got = ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
        Assert.True(got.Wait(10000));
        // Takes one receive of at most 1024 bytes as the whole message.
        return Encoding.UTF8.GetString(buffer, 0, got.Result.Count);
    }
}
