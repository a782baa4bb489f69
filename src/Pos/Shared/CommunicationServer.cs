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

        /// <summary>Tells every point-of-sale client of the flag (a new program to take, its error log to send...).</summary>
        public void BroadcastFlag(ObjectType flag) => Broadcast(Path, JsonConvert.SerializeObject(new { Type = "flag", Object = flag.ToString() }));

        /// <summary>Tells every point-of-sale client that the object is deleted (Send, 0: its whole local database, to receive again).</summary>
        public void BroadcastDelete(Oblelor.StandardObject obj) => Broadcast(Path, JsonConvert.SerializeObject(new { Type = "deleted", Object = obj.ObjectType.ToString(), Id = obj.Id }));

        private System.Security.Cryptography.X509Certificates.X509Certificate2 _certificate;

        /// <summary>The certificate file (private setting CommunicationServerCertificate, a .pfx) for the secure connections of the clients.</summary>
        private static string CertificateFile => Settings.Current.GetPrivate("CommunicationServerCertificate");

        /// <summary>When the certificate in use expires; "Aucun certificat" when none is configured.</summary>
        public string SslExpiration
        {
            get
            {
                if (_certificate == null)
                {
                    CheckForCertificateUpdate(null);
                }
                return _certificate == null ? "Aucun certificat" : _certificate.NotAfter.ToString("yyyy-MM-dd HH:mm");
            }
        }

        /// <summary>Takes the given certificate, or (null) the one in the certificate file, when it expires later than the one in use.</summary>
        public void CheckForCertificateUpdate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            if (certificate == null && !string.IsNullOrWhiteSpace(CertificateFile) && System.IO.File.Exists(CertificateFile))
            {
                certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(CertificateFile);
            }
            if (certificate != null && (_certificate == null || certificate.NotAfter > _certificate.NotAfter))
            {
                _certificate = certificate;
            }
        }

        /// <summary>The service of the path (WebSocketServerAdmin.Path: the admin pages); null while the server is not listening.</summary>
        public WebSocketServiceHost Gethost(string path) => _server?.IsListening == true ? _server.WebSocketServices[path] : null;

        /// <summary>Sends the message in JSON to every client connected to the service.</summary>
        public void Broadcast(WebSocketServiceHost host, object message)
        {
            try
            {
                host?.Sessions.Broadcast(JsonConvert.SerializeObject(message));
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Broadcast", ex);
            }
        }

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
