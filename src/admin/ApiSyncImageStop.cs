/*
 * Endpoint that asks a running image sync to stop. It clears IsRunning and broadcasts
 * "Stopping...". The background loop sees the flag before its next image, so the upload already in
 * progress still finishes.
 */
using Oblelor.Api;
using System.Web;

namespace WebSite.Admin
{
    public class ApiSyncImageStop : ApiBaseJson
    {
        public ApiSyncImageStop() : base(true)
        {
        }

        public override string HandlerPath { get { return "admin/api/images-sync/stop"; } }

        public override object _ProcessRequest(HttpContext context)
        {
            ApiSyncImageGetStatus.GlobalStatus.IsRunning = false;
            ApiSyncImageGetStatus.GlobalStatus.Msg = "Stopping...";
            Websockets.WebsocketCopyImagesStatus.Broadcast(ApiSyncImageGetStatus.GlobalStatus);
            return null;
        }
    }
}
