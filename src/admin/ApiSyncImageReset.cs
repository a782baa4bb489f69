/*
 * Endpoint that resets image synchronisation. It calls the shared reset, marks the shared status
 * as not running with zero images synced, broadcasts that status to WebSocket clients, and returns
 * null.
 */
using Oblelor.Api;
using Pos.Shared;
using System.Web;
using WebSite.Admin.Websockets;

namespace WebSite.Admin
{
    public class ApiSyncImageReset : ApiBaseJson
    {
        public ApiSyncImageReset() : base(true)
        {
        }

        public override string HandlerPath => "admin/api/images-sync/reset";

        public override object _ProcessRequest(HttpContext context)
        {
            Pos.Shared.Images.ResetSync();
            ApiSyncImageGetStatus.GlobalStatus.IsRunning = false;
            ApiSyncImageGetStatus.GlobalStatus.NbImagesSynced = 0;
            WebsocketCopyImagesStatus.Broadcast(ApiSyncImageGetStatus.GlobalStatus);
            return null;
        }
    }
}
