// Part of the message-bus stand-in: receives the messages of one subscription folder by polling
// it on a background thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Azure.ServiceBus
{
    public class SubscriptionClient
    {
        private const int PollIntervalMilliseconds = 200;

        /// <summary>
        /// Message files being handled, shared by all clients in the process, so that two clients
        /// of one subscription never hand out the same file at once.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> InFlight = new ConcurrentDictionary<string, bool>();

        private readonly string _namespaceFolder;
        private readonly string _folder;
        private readonly object _registerLock = new object();
        private Thread _poller;

        /// <summary>Creates the subscription folder (in the topic named by EntityPath) when the namespace exists.</summary>
        public SubscriptionClient(ServiceBusConnectionStringBuilder connectionStringBuilder, string subscriptionName)
        {
            if (connectionStringBuilder == null)
            {
                throw new ArgumentNullException(nameof(connectionStringBuilder));
            }

            if (string.IsNullOrEmpty(subscriptionName))
            {
                throw new ArgumentException("The subscription name is empty.", nameof(subscriptionName));
            }

            _namespaceFolder = BusStore.NamespaceFolder(connectionStringBuilder);
            _folder = Path.Combine(BusStore.TopicFolder(connectionStringBuilder), subscriptionName);
            if (Directory.Exists(_namespaceFolder))
            {
                Directory.CreateDirectory(_folder);
            }
        }

        /// <summary>
        /// Polls the subscription folder every 200 ms. Each file, oldest name first, is read into a
        /// message and handed to the handler, never more at once than MaxConcurrentCalls; with
        /// AutoComplete the file is deleted once the handler completes. A missing namespace folder
        /// is reported on each poll as ServiceBusCommunicationException; an exception from reading
        /// or handling a message is reported too, and the message stays for the next poll.
        /// </summary>
        public void RegisterMessageHandler(Func<Message, CancellationToken, Task> handler, MessageHandlerOptions messageHandlerOptions)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            if (messageHandlerOptions == null)
            {
                throw new ArgumentNullException(nameof(messageHandlerOptions));
            }

            lock (_registerLock)
            {
                if (_poller != null)
                {
                    throw new InvalidOperationException("A message handler has already been registered.");
                }

                _poller = new Thread(() => Poll(handler, messageHandlerOptions)) { IsBackground = true, Name = "Bus subscription poller" };
                _poller.Start();
            }
        }

        private void Poll(Func<Message, CancellationToken, Task> handler, MessageHandlerOptions options)
        {
            var slots = new SemaphoreSlim(options.MaxConcurrentCalls);
            while (true)
            {
                try
                {
                    foreach (var file in ListFiles(options))
                    {
                        if (!InFlight.TryAdd(file, true))
                        {
                            continue;
                        }

                        slots.Wait();
                        Task.Run(() => HandleAsync(file, handler, options)).ContinueWith(task =>
                        {
                            bool ignored;
                            InFlight.TryRemove(file, out ignored);
                            slots.Release();
                        });
                    }
                }
                catch (Exception exception)
                {
                    options.ReportAsync(exception).GetAwaiter().GetResult();
                }

                Thread.Sleep(PollIntervalMilliseconds);
            }
        }

        private string[] ListFiles(MessageHandlerOptions options)
        {
            try
            {
                if (!Directory.Exists(_namespaceFolder))
                {
                    throw BusStore.Unreachable(_namespaceFolder);
                }

                Directory.CreateDirectory(_folder);
                var files = Directory.GetFiles(_folder).Where(file => file.EndsWith(".json", StringComparison.Ordinal)).ToArray();
                Array.Sort(files, StringComparer.Ordinal);
                return files;
            }
            catch (Exception exception)
            {
                var reported = exception as ServiceBusCommunicationException ?? BusStore.Unreachable(_namespaceFolder, exception);
                options.ReportAsync(reported).GetAwaiter().GetResult();
                return new string[0];
            }
        }

        private static async Task HandleAsync(string file, Func<Message, CancellationToken, Task> handler, MessageHandlerOptions options)
        {
            try
            {
                string text;
                try
                {
                    text = File.ReadAllText(file, BusStore.Utf8);
                }
                catch (FileNotFoundException)
                {
                    // Completed by another client meanwhile.
                    return;
                }

                var message = BusStore.Deserialize(text, Path.GetFileNameWithoutExtension(file));
                await handler(message, CancellationToken.None).ConfigureAwait(false);
                if (options.AutoComplete)
                {
                    File.Delete(file);
                }
            }
            catch (Exception exception)
            {
                await options.ReportAsync(exception).ConfigureAwait(false);
            }
        }
    }
}
