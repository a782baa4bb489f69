using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

namespace Pos.Shared
{
    /// <summary>
    /// The admin pages' scripts connect to the communication server at Path (Settings.WebSocketUrl + "/ws")
    /// and are told the progress of the long tasks (inventory mode, image sync...).
    /// </summary>
    public class WebSocketServerAdmin : WebSocketBehavior
    {
        public const string Path = "/ws";

        /// <summary>Sends the message in JSON, with its Type, to every admin page connected.</summary>
        public static void Broadcast(IWebSocketMessageType message)
        {
            var json = JObject.FromObject(message);
            json["Type"] = message.Type;
            CommunicationServer.Current.Broadcast(Path, json.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
