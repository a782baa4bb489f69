/*
 * Constructing this class registers, on the given scheduler, the handler that sends each
 * SendMessage work item as an e-mail.
 */
using Newtonsoft.Json;

namespace Oblelor.Com
{
    /// <summary>E-mails scheduled for later (work items SendMessage, data: the message in JSON).</summary>
    public class SendMessageScheduled
    {
        public const string Action = "SendMessage";

        public class Message
        {
            public string To;
            public string Subject;
            public string Body;
        }

        public SendMessageScheduled(Scheduler scheduler)
        {
            scheduler.Register(Action, item =>
            {
                // The item's Data must hold a Message in JSON; To, Subject and Body go to
                // SendEmail.Send as they are.
                var message = JsonConvert.DeserializeObject<Message>(item.Data);
                SendEmail.Send(message.To, message.Subject, message.Body);
            });
        }
    }
}
