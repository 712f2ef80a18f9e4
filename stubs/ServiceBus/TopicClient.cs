// Part of the message-bus stand-in: sends a message by writing it as a JSON file into every
// subscription folder of the topic (see BusStore for the format).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Azure.ServiceBus
{
    public class TopicClient
    {
        private readonly ServiceBusConnectionStringBuilder _builder;

        public TopicClient(ServiceBusConnectionStringBuilder connectionStringBuilder)
        {
            _builder = connectionStringBuilder ?? throw new ArgumentNullException(nameof(connectionStringBuilder));
            BusStore.TopicFolder(_builder);
        }

        /// <summary>
        /// Fails with ServiceBusCommunicationException when the namespace folder is missing. A
        /// topic without a folder has no subscriptions, so the message goes nowhere.
        /// </summary>
        public Task SendAsync(Message message)
        {
            try
            {
                Send(message);
                return Task.CompletedTask;
            }
            catch (Exception exception)
            {
                return Task.FromException(exception);
            }
        }

        private void Send(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (string.IsNullOrEmpty(message.MessageId))
            {
                message.MessageId = Guid.NewGuid().ToString();
            }

            var namespaceFolder = BusStore.NamespaceFolder(_builder);
            var topicFolder = BusStore.TopicFolder(_builder);
            if (!Directory.Exists(namespaceFolder))
            {
                throw BusStore.Unreachable(namespaceFolder);
            }

            if (!Directory.Exists(topicFolder))
            {
                return;
            }

            var name = BusStore.NewFileName(message.MessageId);
            var text = BusStore.Serialize(message);
            try
            {
                foreach (var subscriptionFolder in Directory.GetDirectories(topicFolder))
                {
                    // Written under a temporary name and moved, so a poller never reads half a file.
                    var temporary = Path.Combine(subscriptionFolder, name + ".tmp");
                    File.WriteAllText(temporary, text, BusStore.Utf8);
                    File.Move(temporary, Path.Combine(subscriptionFolder, name));
                }
            }
            catch (DirectoryNotFoundException exception)
            {
                throw BusStore.Unreachable(namespaceFolder, exception);
            }
        }
    }
}
