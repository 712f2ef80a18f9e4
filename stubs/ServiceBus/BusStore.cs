// Part of the message-bus stand-in: where namespaces, topics and subscriptions live on disk, and
// the JSON file of one message:
//   { "MessageId": "<id>", "UserProperties": { "<name>": <value>, ... }, "Body": "<UTF-8 text>" }
// named "<19-digit UTC tick stamp>_<id>.json", so names sort by time.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.ServiceBus
{
    internal static class BusStore
    {
        internal static readonly Encoding Utf8 = new UTF8Encoding(false);

        private static readonly object StampLock = new object();
        private static long _lastStamp;

        /// <summary>App_Data/ServiceBus/&lt;endpoint host&gt;/ under the app base directory.</summary>
        internal static string NamespaceFolder(ServiceBusConnectionStringBuilder builder)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "ServiceBus", builder.Host);
        }

        internal static string TopicFolder(ServiceBusConnectionStringBuilder builder)
        {
            if (string.IsNullOrEmpty(builder.EntityPath))
            {
                throw new ArgumentException("The connection string names no EntityPath (topic).", nameof(builder));
            }

            return Path.Combine(NamespaceFolder(builder), builder.EntityPath);
        }

        internal static ServiceBusCommunicationException Unreachable(string namespaceFolder, Exception innerException = null)
        {
            return new ServiceBusCommunicationException("The namespace cannot be reached: no folder " + namespaceFolder + ".", innerException);
        }

        /// <summary>A UTC tick stamp, rising strictly within the process, plus the id (file-name safe).</summary>
        internal static string NewFileName(string messageId)
        {
            long stamp;
            lock (StampLock)
            {
                stamp = Math.Max(DateTime.UtcNow.Ticks, _lastStamp + 1);
                _lastStamp = stamp;
            }

            var id = new StringBuilder();
            foreach (var c in messageId)
            {
                var safe = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_';
                id.Append(safe ? c : '_');
                if (id.Length == 100)
                {
                    break;
                }
            }

            return stamp.ToString("D19") + "_" + id + ".json";
        }

        internal static string Serialize(Message message)
        {
            var properties = new JObject();
            foreach (var pair in message.UserProperties)
            {
                properties[pair.Key] = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);
            }

            var json = new JObject
            {
                ["MessageId"] = message.MessageId,
                ["UserProperties"] = properties,
                ["Body"] = message.Body == null ? null : Encoding.UTF8.GetString(message.Body)
            };
            return json.ToString();
        }

        /// <summary>
        /// Reads a message file. Names match case-insensitively; a missing id is the file's name
        /// without extension. Whole numbers come back as long, strings as string (dates are not
        /// parsed), objects and arrays as JToken; a body that is not a string is its JSON text.
        /// </summary>
        internal static Message Deserialize(string text, string fallbackId)
        {
            JObject json;
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                json = JObject.Load(reader);
            }

            var body = json.GetValue("Body", StringComparison.OrdinalIgnoreCase);
            var bodyText = body == null || body.Type == JTokenType.Null ? null
                : body.Type == JTokenType.String ? (string)body : body.ToString(Formatting.None);
            var message = new Message(bodyText == null ? null : Encoding.UTF8.GetBytes(bodyText));

            var id = json.GetValue("MessageId", StringComparison.OrdinalIgnoreCase);
            message.MessageId = id == null || id.Type == JTokenType.Null || (string)id == "" ? fallbackId : (string)id;

            var properties = json.GetValue("UserProperties", StringComparison.OrdinalIgnoreCase) as JObject;
            if (properties != null)
            {
                foreach (var property in properties.Properties())
                {
                    var value = property.Value as JValue;
                    message.UserProperties[property.Name] = value != null ? value.Value : property.Value;
                }
            }

            return message;
        }
    }
}
