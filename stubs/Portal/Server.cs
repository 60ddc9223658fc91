// Stand-in for the game portal's servers: the patch server, the sign-in service, the keep-online
// check, the portal's pages and the background service's download list. The game server and the
// sign-in service themselves are not rebuilt; this small HTTP server answers what the launcher's
// code reads, computed from what it is sent (answers in Portal.cs).
// It is an HTTP proxy-style server on 127.0.0.1: programs started with http_proxy pointing here send
// absolute URLs ("GET http://www.pellarel.example/ HTTP/1.1") and CONNECT host:443 for https, which
// is answered with TLS under a certificate made for the run; plain origin-form requests ("GET
// /patch/config.ini") reach the patch server's address. One request per connection (Connection: close).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Portal
{
    public class Request
    {
        public string Method, Scheme = "http", Host, Path, Query = "";
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
        public IPAddress Remote;

        public string Header(string name) { string v; return Headers.TryGetValue(name, out v) ? v : null; }
    }

    public class Response
    {
        public int Status = 200;
        public string Type = "text/html; charset=utf-8", Location;
        public byte[] Body = new byte[0];
        public List<string> Cookies = new List<string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Response Text(string text, string type = "text/html; charset=utf-8", int status = 200)
        {
            return new Response { Status = status, Type = type, Body = Encoding.UTF8.GetBytes(text) };
        }
    }

    public sealed class Server : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Answers answers;
        private readonly X509Certificate2 cert;
        public int Port { get; private set; }

        private Server(int port, Settings settings)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            answers = new Answers(settings, Port);
            cert = Certificate(settings);
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>Starts the stand-in on 127.0.0.1:port (0 picks a free port, see Port); Stop or Dispose ends it.</summary>
        public static Server Start(int port, Settings settings = null)
        {
            return new Server(port, settings ?? new Settings());
        }

        public void Stop() { listener.Stop(); }
        public void Dispose() { Stop(); }

        public static void Main(string[] args)
        {
            int port;
            var settings = Settings.Parse(args, out port);
            var server = Start(port, settings);
            Console.WriteLine("Portal stand-in on http://127.0.0.1:" + server.Port + " (patch server: http://127.0.0.1:" + server.Port + "/patch)");
            Thread.Sleep(Timeout.Infinite);
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    var remote = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
                    var req = Read(stream, remote);
                    if (req == null) return;
                    if (req.Method == "CONNECT")
                    {
                        Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        var ssl = new SslStream(stream, false);
                        ssl.AuthenticateAsServer(cert, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                        stream = ssl;
                        string host = req.Path;
                        req = Read(stream, remote);
                        if (req == null) return;
                        req.Scheme = "https";
                        if (req.Host == null) req.Host = host.Split(':')[0];
                    }
                    Response resp;
                    try { resp = answers.Handle(req); }
                    catch (Exception e) { resp = Response.Text(e.ToString(), "text/plain; charset=utf-8", 500); }
                    Console.WriteLine(req.Method + " " + req.Scheme + "://" + req.Host + req.Path + req.Query + " -> " + resp.Status);
                    Send(stream, req, resp);
                    stream.Flush();
                }
                catch (Exception e)
                {
                    Console.WriteLine("connection error: " + e.Message);
                }
            }
        }

        private static Request Read(Stream s, IPAddress remote)
        {
            var head = new StringBuilder();
            int b;
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                if ((b = s.ReadByte()) < 0) return null;
                head.Append((char)b);
            }
            var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var first = lines[0].Split(' ');
            var req = new Request { Method = first[0], Remote = remote.IsIPv4MappedToIPv6 ? remote.MapToIPv4() : remote };
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0) req.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            string target = first[1];
            if (req.Method == "CONNECT") { req.Path = target; return req; }
            if (target.StartsWith("http://") || target.StartsWith("https://"))
            {
                int slash = target.IndexOf('/', target.IndexOf("//") + 2);
                req.Host = slash < 0 ? target.Substring(target.IndexOf("//") + 2) : target.Substring(target.IndexOf("//") + 2, slash - target.IndexOf("//") - 2);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            else if (req.Header("Host") != null) req.Host = req.Header("Host");
            if (req.Host != null) req.Host = req.Host.Split(':')[0].ToLowerInvariant();
            int q = target.IndexOf('?');
            req.Path = q < 0 ? target : target.Substring(0, q);
            req.Query = q < 0 ? "" : target.Substring(q);
            int length;
            if (int.TryParse(req.Header("Content-Length"), out length) && length > 0)
            {
                if ("100-continue".Equals(req.Header("Expect"), StringComparison.OrdinalIgnoreCase))
                    Write(s, "HTTP/1.1 100 Continue\r\n\r\n");
                req.Body = new byte[length];
                for (int read = 0, n; read < length; read += n)
                    if ((n = s.Read(req.Body, read, length - read)) <= 0) return null;
            }
            return req;
        }

        private static void Send(Stream s, Request req, Response resp)
        {
            var head = new StringBuilder("HTTP/1.1 " + resp.Status + " " + Reason(resp.Status) + "\r\n");
            head.Append("Content-Type: " + resp.Type + "\r\nContent-Length: " + resp.Body.Length + "\r\nConnection: close\r\n");
            if (resp.Location != null) head.Append("Location: " + resp.Location + "\r\n");
            foreach (var c in resp.Cookies) head.Append("Set-Cookie: " + c + "\r\n");
            foreach (var h in resp.Headers) head.Append(h.Key + ": " + h.Value + "\r\n");
            Write(s, head + "\r\n");
            if (req.Method != "HEAD") s.Write(resp.Body, 0, resp.Body.Length);
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 206: return "Partial Content";
                case 302: return "Found";
                case 404: return "Not Found";
                default: return "Status";
            }
        }

        private static void Write(Stream s, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The https hosts that the programs name.</summary>
        private static readonly string[] HttpsHosts = { "www.pellarel.example", "pellarel.com", "login.pellarel.com", "passport.pellarel.com", "funservice.pellarel.com", "login.example" };

        /// <summary>
        /// The certificate for every https host that the programs name (HttpsHosts), portal.pfx in the
        /// settings' CertDir; made with openssl when missing or without one of them, and then, if the settings
        /// ask for it, made Mono's user trust store with cert-sync --user (which syncs that store to the
        /// one file; the name carries the time, as cert-sync's BTLS store names files by subject hash).
        /// </summary>
        private static X509Certificate2 Certificate(Settings settings)
        {
            Directory.CreateDirectory(settings.CertDir);
            string pem = Path.Combine(settings.CertDir, "portal.pem"), key = Path.Combine(settings.CertDir, "portal.key"),
                pfx = Path.Combine(settings.CertDir, "portal.pfx");
            if (!File.Exists(pfx) || !Names(new X509Certificate2(pfx, "")))
            {
                Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 825 -subj \"/CN=Portal stand-in " + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "\" -keyout \"" + key + "\" -out \"" + pem +
                    "\" -addext \"subjectAltName=DNS:" + string.Join(",DNS:", HttpsHosts) + "\"");
                Run("openssl", "pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass: -in \"" + pem +
                    "\" -inkey \"" + key + "\" -out \"" + pfx + "\"");
                if (settings.Trust) Run("cert-sync", "--quiet --user \"" + pem + "\"");
            }
            return new X509Certificate2(pfx, "");
        }

        /// <summary>The certificate's subjectAltName holds every https host (each name in it as ASCII after its length).</summary>
        private static bool Names(X509Certificate2 cert)
        {
            var names = cert.Extensions["2.5.29.17"];
            string text = names == null ? "" : Encoding.ASCII.GetString(names.RawData);
            return Array.TrueForAll(HttpsHosts, host => text.Contains((char)host.Length + host));
        }

        private static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception(file + " " + args + ": " + err);
            }
        }
    }
}
