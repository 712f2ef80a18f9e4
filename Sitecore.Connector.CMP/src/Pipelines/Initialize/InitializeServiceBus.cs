/*
 * Runs as a startup pipeline step that connects the connector to the service bus, provided the
 * config item exists. It opens a topic client for outgoing results and a subscription client for
 * incoming messages. Its handler runs the import-entity pipeline for each message and sends back a
 * JSON result with ids and any exception. Receive errors of the types listed in
 * Constants.AggregatedExceptions are counted and logged at most once per aggregation interval.
 * Other receive errors are logged every time. Settings are kept in a static field because the
 * static handlers read them.
 */
using Constants = Sitecore.Connector.CMP.Constants;

namespace Sitecore.Connector.CMP.Pipelines.Initialize
{
    using Helpers;
    using Microsoft.Azure.ServiceBus;
    using Pipelines.ImportEntity;
    using Newtonsoft.Json.Linq;
    using Sitecore.Abstractions;
    using Sitecore.Pipelines;
    using System;
    using System.Text;
    using System.Threading.Tasks;
    using Sitecore.Connector.CMP.ConsumptionTracking;

    public class InitializeServiceBus
    {
        /// <summary>
        /// Static, so the settings of the most recently constructed instance are the ones the
        /// static handlers use.
        /// </summary>
        private static CmpSettings _settings;
        private readonly BaseFactory _factory;
        private readonly BaseLog _logger;

        private SubscriptionClient _subscriptionClient;
        private TopicClient _topicClient;

        public InitializeServiceBus(BaseFactory factory, BaseLog logger, CmpSettings settings)
        {
            _factory = factory;
            _logger = logger;
            _settings = settings;
        }

        /// <summary>
        /// Defaults to DateTime.MinValue, so the first aggregated exception is always logged. One
        /// window is shared by all aggregated types.
        /// </summary>
        protected static DateTime LastExceptionRaised { get; set; }

        public void Process(PipelineArgs args)
        {
            if (args.Aborted)
            {
                return;
            }

            try
            {
                var item = BaseHelper.GetConfigItem(_factory, _settings);

                // Without the config item no clients are created, so no messages are received.
                if (item == null)
                {
                    _logger.Warn(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, "Cannot get the config item."), this);

                    return;
                }

                _topicClient = new TopicClient(new ServiceBusConnectionStringBuilder(_settings.ServiceBusEntityPathOut));

                _subscriptionClient = new SubscriptionClient(
                    new ServiceBusConnectionStringBuilder(_settings.ServiceBusEntityPathIn), _settings.ServiceBusSubscriptionName);

                // MaxConcurrentCalls = 1 processes messages one at a time. AutoComplete completes
                // a message once the handler finishes without throwing. ProcessMessagesAsync
                // catches everything, so every received message is completed.
                var messageHandlerOptions = new MessageHandlerOptions(eventArgs => ExceptionReceivedHandler(eventArgs, _logger))
                {
                    MaxConcurrentCalls = 1,
                    AutoComplete = true
                };

                // The cancellation token is not passed on.
                _subscriptionClient.RegisterMessageHandler((message, token) => ProcessMessagesAsync(_topicClient, message, _logger), messageHandlerOptions);

                //[Consumption tracking] Track connector was installed
                Telemetry.TrackCMPInstalled();
            }
            catch (Exception ex)
            {
                _logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, ex.Message), ex, this);
            }
        }


        private static async Task ProcessMessagesAsync(TopicClient topicClient, Message inputMessage, BaseLog logger)
        {
            try
            {
                var importEntityPipelineArgs = new ImportEntityPipelineArgs(inputMessage);

                // The pipeline runs synchronously. Its outcome is read back from the args fields
                // below.
                CorePipeline.Run(_settings.ImportEntityPipelineName, importEntityPipelineArgs);

                // Each key is added only when its source is present. For example, a successful
                // import yields input_message_id, item_id, target_id and target_identifier, with
                // no exception keys.
                var jObject = new JObject
                {
                    ["input_message_id"] = inputMessage.MessageId
                };

                if (importEntityPipelineArgs.Item != null)
                {
                    jObject["item_id"] = importEntityPipelineArgs.Item?.ID?.ToString();
                }

                if (importEntityPipelineArgs.Entity != null)
                {
                    jObject["target_id"] = importEntityPipelineArgs.Entity.Id;
                    jObject["target_identifier"] = importEntityPipelineArgs.Entity.Identifier;
                }

                if (importEntityPipelineArgs.Exception != null)
                {
                    jObject["exception_message"] = importEntityPipelineArgs.Exception.Message;
                    // This is the full type name, such as "System.InvalidOperationException".
                    jObject["exception_type"] = importEntityPipelineArgs.Exception.GetType().ToString();
                }

                var resultMessage = new Message(
                                           Encoding.UTF8.GetBytes(jObject.ToString()));

                logger.Info(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, string.Format("Sending a message: {0}", jObject)), resultMessage);

                // A send failure is caught below and only logged. The result is not resent.
                await topicClient.SendAsync(resultMessage).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, "Exception was trown when processing Servie Bus message"), exception, typeof(InitializeServiceBus));
            }
        }

        private static Task ExceptionReceivedHandler(ExceptionReceivedEventArgs exceptionReceivedEventArgs, BaseLog logger)
        {
            // Aggregation is keyed by the exception type's short Name, not its full name.
            if (Constants.AggregatedExceptions.ContainsKey(exceptionReceivedEventArgs.Exception.GetType().Name))
            {
                // With a 60-second interval and the last log at 10:00:00, an exception at 10:00:30
                // only increments the counter. One at 10:01:05 logs the count and restarts the
                // window.
                if (LastExceptionRaised.AddSeconds(_settings.AggregationIntervalTimeInSeconds) > DateTime.Now)
                {
                    Constants.AggregatedExceptions[exceptionReceivedEventArgs.Exception.GetType().Name]++;

                    return Task.CompletedTask;
                }

                // The "+ 1" includes the current exception in the reported count.
                logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, string.Format("Message handler encountered network exceptions ({0}) {1}.", Constants.AggregatedExceptions[exceptionReceivedEventArgs.Exception.GetType().Name] + 1, exceptionReceivedEventArgs.Exception)), exceptionReceivedEventArgs.Exception, typeof(InitializeServiceBus));

                // Resetting the counter and the timestamp together starts a fresh window.
                Constants.AggregatedExceptions[exceptionReceivedEventArgs.Exception.GetType().Name] = 0;
                LastExceptionRaised = DateTime.Now;

                return Task.CompletedTask;
            }

            logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, string.Format("Message handler encountered an exception {0}.", exceptionReceivedEventArgs.Exception)), exceptionReceivedEventArgs.Exception, typeof(InitializeServiceBus));

            return Task.CompletedTask;
        }
    }
}
