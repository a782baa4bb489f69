using System.Collections.Generic;
using System.Web;

namespace WebSite
{
    /// <summary>A message shown to the user on the next page rendered; kept in the session until shown.</summary>
    public class UserMessage
    {
        public MsgCategory Category { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }
        /// <summary>Identifies a message that scripts look for.</summary>
        public string MsgId { get; set; }
        /// <summary>A link the message offers, with its text.</summary>
        public string Url { get; set; }
        public string UrlText { get; set; }

        public UserMessage()
        {
        }

        public UserMessage(MsgCategory category, string text, string title = null)
        {
            Category = category;
            Text = text;
            Title = title;
        }

        /// <summary>The message as the admin master page shows it.</summary>
        public string ToHtml() =>
            $"<div class=\"msg msg-{Category}\">" + (Title == null ? "" : $"<b>{HttpUtility.HtmlEncode(Title)}</b> ") + HttpUtility.HtmlEncode(Text) + "</div>";

        public static List<UserMessage> GetMessages()
        {
            var context = HttpContext.Current;
            var messages = (context.Session?["messages"] ?? context.Items["messages"]) as List<UserMessage>;
            if (messages == null)
            {
                messages = new List<UserMessage>();
                if (context.Session != null)
                {
                    context.Session["messages"] = messages;
                }
                else
                {
                    context.Items["messages"] = messages;
                }
            }
            return messages;
        }

        public static UserMessage AddMessage(MsgCategory category, string text, string title = null, string url = null, string urlText = null)
        {
            var message = new UserMessage { Category = category, Text = text, Title = title, Url = url, UrlText = urlText };
            GetMessages().Add(message);
            return message;
        }

        public static UserMessage AddMessage(MsgCategory category, string text, string titleOverride) => AddMessage(category, text, titleOverride, null, null);

        /// <summary>Starts a new list: a list that GetMessages handed out keeps its messages.</summary>
        public static void ClearMessage()
        {
            HttpContext.Current.Session?.Remove("messages");
            HttpContext.Current.Items.Remove("messages");
        }
    }
}
