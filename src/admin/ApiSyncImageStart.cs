/*
 * Endpoint that starts uploading images in the background and returns at once: true if a run was
 * started, false if the shared status already shows one running. The background task gets the
 * images to sync from UpdateStats and uploads each one. It broadcasts the shared status over
 * WebSocket after every step. The stop and reset endpoints only clear IsRunning, and this loop
 * reads that flag before each image.
 */
using Oblelor.Api;
using Pos.Shared;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using WebSite.Admin.Api;
using WebSite.Admin.Websockets;

namespace WebSite.Admin
{
    public class ApiSyncImageStart : ApiBaseJson
    {
        public ApiSyncImageStart() : base(true)
        {
        }

        public override string HandlerPath { get { return "admin/api/images-sync/start"; } }

        /// <summary>
        /// This is a fire and forget api, that returns immediately, and bases its progression only on websockets
        /// </summary>
        public override object _ProcessRequest(HttpContext context)
        {
            var globalStatus = ApiSyncImageGetStatus.GlobalStatus;
            if (globalStatus.IsRunning)
            {
                return false;
            }
            // Set before the task is queued, so a second request that arrives before the task
            // starts already sees the run and returns false.
            globalStatus.IsRunning = true;

            Task.Run(() =>
            {
                try
                {
                    globalStatus.IsRunning = true;
                    globalStatus.Error = null;
                    globalStatus.NbErrors = 0;

                    globalStatus.Msg = "Starting...";
                    BroadcastStatus();

                    var syncImages = globalStatus.UpdateStats();
                    BroadcastStatus();
                    if (syncImages.Any())
                    {
                        foreach (var image in syncImages)
                        {
                            // A stop request clears IsRunning. The loop then exits before the next
                            // image, skipping "Done!" and the final reset below.
                            if (!globalStatus.IsRunning)
                            {
                                globalStatus.Msg = "Stopped";
                                BroadcastStatus();
                                return;
                            }
                            // Counted before the upload, so failed images are included in
                            // NbImagesSynced.
                            globalStatus.NbImagesSynced++;
                            globalStatus.Msg = $"#{image.Id}...";
                            try
                            {
                                ImageUpload.UploadFile(image.Id, image.Md5);
                            }
                            catch (Exception ex)
                            {
                                // A failed image only records its message and the loop continues;
                                // a later failure overwrites the message.
                                globalStatus.Error = ex.Message;
                            }
                            BroadcastStatus();
                        }
                    }
                    globalStatus.Msg = "Done!";
                }
                catch (Exception ex)
                {
                    ExceptionLog.Log("sync-image", ex);
                    globalStatus.SetError(ex.Message);
                }
                // Reached after normal completion or after an outer error, but not after a stop.
                globalStatus.IsRunning = false;
                BroadcastStatus();
            });

            return true;
        }
        private void BroadcastStatus()
        {
            WebsocketCopyImagesStatus.Broadcast(ApiSyncImageGetStatus.GlobalStatus);
        }
    }
}
