/*
 * Starts the connector host once per test run and gives tests the master database, the service
 * provider and a send-and-wait round trip to the connector over the bus. The static constructor
 * clears the bus folders before starting the host, so every test class calls Ready to trigger it
 * first. Import sends a message to the hub_out topic and polls a reply folder for the JSON file
 * answering it. RecordingLog keeps log lines so tests can count them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Azure.ServiceBus;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Sitecore;
using Sitecore.Abstractions;
using Sitecore.Data;
using Sitecore.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Connector.Tests
{
    /// <summary>
    /// Starts the host once on the test output folder (the example's data and both parts' files)
    /// and talks to the connector through the bus folders.
    /// </summary>
    internal static class TestHost
    {
        internal static readonly string Root = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The entity path is appended per topic, so "hub_out" completes it for sends.
        /// </summary>
        private const string Bus = "Endpoint=sb://localhost/;SharedAccessKeyName=test;SharedAccessKey=key;EntityPath=";
        /// <summary>
        /// Import reads reply files from this folder.
        /// </summary>
        private static readonly string Replies = Path.Combine(Root, "App_Data", "ServiceBus", "localhost", "hub_in", "test");

        static TestHost()
        {
            var bus = Path.Combine(Root, "App_Data", "ServiceBus", "localhost");
            // Every topic folder is deleted so no message from an earlier run is still waiting,
            // and the reply folder is recreated before the host starts.
            foreach (var topic in Directory.GetDirectories(bus))
            {
                Directory.Delete(topic, true);
            }

            Directory.CreateDirectory(Replies);
            Host.Start(Root);
        }

        /// <summary>
        /// Makes sure the host has started; each test class calls it first.
        /// </summary>
        internal static void Ready()
        {
        }

        internal static Database Master => Database.GetDatabase("master");

        /// <summary>
        /// GetService gives null when nothing of that type is registered.
        /// </summary>
        internal static T Get<T>() => ServiceLocator.ServiceProvider.GetService<T>();

        /// <summary>
        /// Builds the type with constructor arguments taken from the provider, whether or not the
        /// type itself is registered.
        /// </summary>
        internal static T Create<T>() => ActivatorUtilities.CreateInstance<T>(ServiceLocator.ServiceProvider);

        /// <summary>
        /// Sends a message naming the entity to the connector's topic and gives its reply.
        /// </summary>
        internal static JObject Import(long targetId)
        {
            // The body is empty: the entity is named only by the target_id property, and a new
            // MessageId lets the reply be matched.
            var message = new Message(new byte[0]) { MessageId = Guid.NewGuid().ToString() };
            message.UserProperties["target_id"] = targetId;
            new TopicClient(new ServiceBusConnectionStringBuilder(Bus + "hub_out")).SendAsync(message).Wait();
            // Polls up to 600 times with 100 ms sleeps, about a minute, before throwing.
            for (var wait = 0; wait < 600; wait++)
            {
                foreach (var file in Directory.GetFiles(Replies, "*.json"))
                {
                    // Each file is an envelope whose Body is itself JSON text, so it is parsed
                    // twice.
                    var reply = JObject.Parse(JObject.Parse(File.ReadAllText(file))["Body"].ToString());
                    if ((string)reply["input_message_id"] == message.MessageId)
                    {
                        // Only the matching reply is deleted; replies to other messages stay for
                        // their own callers.
                        File.Delete(file);
                        return reply;
                    }
                }

                Thread.Sleep(100);
            }

            throw new TimeoutException("No reply for " + targetId);
        }
    }

    /// <summary>
    /// A log that keeps what is written to it.
    /// </summary>
    internal class RecordingLog : BaseLog
    {
        /// <summary>
        /// Add and Count lock this list, so a count taken while the host is writing sees a
        /// consistent list.
        /// </summary>
        internal readonly List<string> Lines = new List<string>();

        public override void Info(string message, object owner) => Add("INFO " + message);

        public override void Warn(string message, object owner) => Add("WARN " + message);

        public override void Error(string message, object owner) => Add("ERROR " + message);

        /// <summary>
        /// The overloads taking an exception record only the message.
        /// </summary>
        public override void Error(string message, Exception exception, object owner) => Add("ERROR " + message);

        public override void Error(string message, Exception exception, Type owner) => Add("ERROR " + message);

        /// <summary>
        /// Matches anywhere in a line, level prefix included, so Count("WARN ") counts the
        /// warnings.
        /// </summary>
        internal int Count(string text)
        {
            lock (Lines)
            {
                return Lines.Count(l => l.Contains(text));
            }
        }

        private void Add(string line)
        {
            lock (Lines)
            {
                Lines.Add(line);
            }
        }
    }
}
