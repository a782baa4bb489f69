/*
 * Tracks the progress of image synchronization for administrators. One endpoint refreshes a single
 * shared status object and returns it; the other returns the sync log as plain text.
 */
using Oblelor.Api;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace WebSite.Admin
{
  public class ApiSyncImageGetStatus : ApiBaseJson
  {
    /// <summary>
    /// Every request and thread in the process shares this object, and the status endpoint changes
    /// it in place before returning it.
    /// </summary>
    public static Status GlobalStatus = new Status();

    public ApiSyncImageGetStatus() : base(isForAdmin: true)
    {
    }

    public override string HandlerPath => "admin/api/images-sync/status";

    public class Status : IWebSocketMessageType
    {
      public bool IsRunning { get; set; }
      public int? NbImages { get; set; }
      public int NbImagesSynced { get; set; }
      public string Msg { get; set; }
      public int NbErrors { get; set; }
      public string Error { get; set; }
      public string Type => "SyncImagesStatus";

      /// <summary>
      /// Only the latest error text is kept, while the counter grows across calls.
      /// </summary>
      public void SetError(string error)
      {
        this.Error = error;
        NbErrors++;
      }

      public IEnumerable<ImageIdMd5> UpdateStats()
      {
        var syncImages = Images.GetImagesToSync();
        NbImages = Images.GetNbImages();
        // The synced count is derived rather than tracked: with 120 images and 20 still to sync,
        // it becomes 100.
        NbImagesSynced = NbImages.Value - syncImages.Count;
        return syncImages;
      }
    }

    public override object _ProcessRequest(HttpContext context)
    {
      GlobalStatus.UpdateStats();
      return GlobalStatus;
    }
  }

  public class ApiSyncImageLog : ApiBase
  {
    public ApiSyncImageLog() : base(isForAdmin: true)
    {
    }

    public override string HandlerPath => "admin/api/images-sync/logs";

    protected override void _PreProcessRequest(HttpContext context)
    {
      context.Response.ContentType = "text/plain";
      context.Response.Write(System.IO.File.ReadAllText(Pos.LogFile.GetLogFilename("sync-image", true, true)));
    }
  }
}
