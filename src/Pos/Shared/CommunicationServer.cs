using System;
using System.Net;
using Newtonsoft.Json;
using WebSocketSharp.Server;

namespace Pos.Shared
{
    /// <summary>
    /// The WebSocket server that the point-of-sale clients stay connected to (127.0.0.1, port of the
    /// setting CommunicationServerPort): they are told of each object that changes.
    /// </summary>
    public class CommunicationServer
    {
        public const string Path = "/pos";
        public static CommunicationServer Current { get; } = new CommunicationServer();

        private WebSocketServer _server;

        public class Client : WebSocketBehavior
        {
        }

        public int Port => Util.StrToInt(Settings.Current.Get("CommunicationServerPort"), 8181);

        /// <summary>Starts the server unless it is listening already.</summary>
        public void Start()
        {
            lock (this)
            {
                if (_server?.IsListening == true)
                {
                    return;
                }
                _server = new WebSocketServer(IPAddress.Loopback, Port);
                _server.AddWebSocketService<Client>(Path);
                _server.AddWebSocketService<WebSocketServerAdmin>(WebSocketServerAdmin.Path);
                _server.Start();
                Pos.LogFile.Log("startup", "communication server listening on port " + Port);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                _server?.Stop();
                _server = null;
            }
        }

        /// <summary>Sends the text to every client connected at the path.</summary>
        public void Broadcast(string path, string text)
        {
            try
            {
                if (_server?.IsListening == true)
                {
                    _server.WebSocketServices[path].Sessions.Broadcast(text);
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Broadcast", ex);
            }
        }

        /// <summary>Sends the object (its type's name and its JSON) to every point-of-sale client.</summary>
        public void Broadcast(object obj) =>
            Broadcast(Path, JsonConvert.SerializeObject(new { Type = "object", Object = obj.GetType().Name, Data = obj }));

        public void NotifyChange(string type, int id)
        {
            try
            {
                if (_server?.IsListening == true)
                {
                    _server.WebSocketServices[Path].Sessions.Broadcast(JsonConvert.SerializeObject(new { Type = "changed", Object = type, Id = id }));
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("NotifyChange", ex);
            }
        }
    }
}
