/*
 * Brings the installation up to the latest patch one version at a time. It broadcasts a
 * PatchingStart message with the current and latest versions, then installs each next patch. Each
 * PatchResponse is sent to the /ws host as it completes, and the loop stops at the first failure.
 * The JSON result is the list of responses in install order.
 */
using Oblelor.Api;
using Newtonsoft.Json;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web;
using System.Web.SessionState;
using WebSite;

namespace WebSite.Admin
{
    public class ApiPatchApply : ApiBaseJson, IRequiresSessionState
    {
        public ApiPatchApply() : base(true)
        {
        }

        public override string HandlerPath
        {
            get
            {
                return "api/patch/apply";
            }
        }

        public override object _ProcessRequest(HttpContext context)
        {
            // Allows up to 600 seconds, since several patches may run in one request.
            context.Server.ScriptTimeout = 600;
            var notifySocket = CommunicationServer.Current.Gethost("/ws");

            var resp = new List<PatchResponse>();
            var currentVersion = Settings.Current.Version;
            WebSocketServerAdmin.Broadcast(new PatchingStart { CurrentVersion = currentVersion, LatestVersion = Patch.LatestVersion });

            while(currentVersion < Patch.LatestVersion)
            {
                var patchResponse = new PatchResponse();
                // PatchNumber holds the version before the install: from version 5 with latest 7,
                // patches 6 and 7 run and report 5 and 6.
                patchResponse.PatchNumber = currentVersion;
                try
                {
                    Patch.InstallPatch(currentVersion + 1);
                    // Advanced only on success, so a failed patch leaves the version where it was
                    // and the loop ends below.
                    currentVersion++;
                    patchResponse.Success = true;
                }
                catch(Exception ex)
                {
                    ExceptionLog.Log("Failed to installed patch " + currentVersion, ex);
                    patchResponse.Success = false;
                    UserMessage.AddMessage(MsgCategory.ERROR, ex.Message, string.Format("Failed to install patch #{0}", currentVersion));
                }
                patchResponse.Messages = UserMessage.GetMessages();
                // Cleared for each patch, so each response carries only its own messages.
                UserMessage.ClearMessage();

                resp.Add(patchResponse);
                CommunicationServer.Current.Broadcast(notifySocket, patchResponse);

                if(!patchResponse.Success)
                    break;
            }
            UserMessage.ClearMessage();
            return resp;
        }
    }

    public class PatchingStart : IWebSocketMessageType
    {
        public string Type
        {
			get
			{
                return "PatchingStart";
			}
		}
        public int CurrentVersion;
		public int LatestVersion;
	}
}
