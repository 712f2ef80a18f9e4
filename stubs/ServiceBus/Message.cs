// Part of the message-bus stand-in: one message, as sent by TopicClient and handed out by
// SubscriptionClient.
using System.Collections.Generic;

namespace Microsoft.Azure.ServiceBus
{
    public class Message
    {
        public Message(byte[] body)
        {
            Body = body;
        }

        public byte[] Body { get; set; }

        /// <summary>Set by TopicClient.SendAsync to a new Guid string when empty.</summary>
        public string MessageId { get; set; }

        public IDictionary<string, object> UserProperties { get; } = new Dictionary<string, object>();
    }
}
