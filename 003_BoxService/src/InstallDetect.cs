/*
 * Runs a WebSocket server on the loopback address, port 8181, started from its own thread. Open
 * connections are kept in a list guarded by a lock. Each incoming message is written to the
 * console and the log, then echoed with an "Echo: " prefix to every open connection, including the
 * sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fleck;
using System.Threading;
namespace BoxService
{
    class InstallDetect
    {
        string ipport = "ws://127.0.0.1:8181";
        public void start()
        {
            Thread thread = new Thread(serverStart);
            thread.Start();
        }
        public void serverStart()
        {
            FleckLog.Level = LogLevel.Debug;
            List<IWebSocketConnection> allSockets = new List<IWebSocketConnection>();
            var server = new WebSocketServer(ipport);
            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                   Tools.xLog(" Open ");
                    lock (allSockets) allSockets.Add(socket);
                };
                socket.OnClose = () =>
                {
                    Tools.xLog(" Close ");
                    lock (allSockets) allSockets.Remove(socket);
                };
                socket.OnMessage = message =>
                {
                    Console.WriteLine(message);
                    Tools.xLog(message);
                    // ToList copies the list, so the sends iterate a snapshot.
                    lock (allSockets) allSockets.ToList().ForEach(s => s.Send("Echo: " + message));
                };
            });
        }
    }


}
