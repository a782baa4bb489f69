using System.Collections.Generic;
using Pos.Shared;

namespace WebSite.Admin
{
    /// <summary>The result of one patch step (api/patch/apply), also sent to the admin pages through the communication server.</summary>
    public class PatchResponse : IWebSocketMessageType
    {
        public string Type => "PatchResponse";
        public int PatchNumber { get; set; }
        public bool Success { get; set; }

        private List<UserMessage> _messages;

        /// <summary>A copy of the messages given: the handler clears the request's list right after.</summary>
        public List<UserMessage> Messages
        {
            get => _messages;
            set => _messages = value == null ? null : new List<UserMessage>(value);
        }
    }
}
