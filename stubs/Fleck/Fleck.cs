// Stand-in for the Fleck WebSocket server, which no registry here serves: only the members that
// 003_BoxService/src/InstallDetect.cs calls. The WebSocket protocol itself is handed on to the
// served package WebSocketSharp-netstandard.
using System;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    public enum LogLevel { Debug, Info, Warn, Error }

    public class FleckLog
    {
        public static LogLevel Level = LogLevel.Info;
    }

    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Task Send(string message);
    }

    public class WebSocketServer
    {
        private readonly Uri location;
        private WebSocketSharp.Server.WebSocketServer server;

        /// <summary>
        /// supportDualStack is ignored here. In Fleck it lets the listener take IPv6 and IPv4
        /// alike.
        /// </summary>
        public WebSocketServer(string location, bool supportDualStack = true)
        {
            this.location = new Uri(location);
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            server = new WebSocketSharp.Server.WebSocketServer(location.GetLeftPart(UriPartial.Authority));
            // Any level but Debug logs only errors, while Fleck at Info also logs Info and Warn
            // messages.
            server.Log.Level = FleckLog.Level == LogLevel.Debug ? WebSocketSharp.LogLevel.Debug : WebSocketSharp.LogLevel.Error;
            server.AddWebSocketService<Connection>(location.AbsolutePath, c => config(c));
            server.Start();
        }

        private class Connection : WebSocketBehavior, IWebSocketConnection
        {
            private Action onOpen = () => { }, onClose = () => { };
            private Action<string> onMessage = m => { };
            Action IWebSocketConnection.OnOpen { get { return onOpen; } set { onOpen = value; } }
            Action IWebSocketConnection.OnClose { get { return onClose; } set { onClose = value; } }
            Action<string> IWebSocketConnection.OnMessage { get { return onMessage; } set { onMessage = value; } }

            public Task Send(string message)
            {
                var done = new TaskCompletionSource<bool>();
                SendAsync(message, ok => done.TrySetResult(ok));
                return done.Task;
            }

            protected override void OnOpen() { onOpen(); }
            protected override void OnClose(CloseEventArgs e) { onClose(); }
            protected override void OnMessage(MessageEventArgs e) { if (e.IsText) onMessage(e.Data); }
        }
    }
}
