using Pos.Shared;

namespace WebSite.Admin.Websockets
{
    /// <summary>The progress of the image sync (admin/api/images-sync), sent to the admin pages.</summary>
    public static class WebsocketCopyImagesStatus
    {
        public static void Broadcast(IWebSocketMessageType status) => WebSocketServerAdmin.Broadcast(status);
    }
}
