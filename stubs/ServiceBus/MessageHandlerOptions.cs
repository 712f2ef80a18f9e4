// Part of the message-bus stand-in: the options of SubscriptionClient.RegisterMessageHandler.
using System;
using System.Threading.Tasks;

namespace Microsoft.Azure.ServiceBus
{
    public class MessageHandlerOptions
    {
        private int _maxConcurrentCalls = 1;

        public MessageHandlerOptions(Func<ExceptionReceivedEventArgs, Task> exceptionReceivedHandler)
        {
            ExceptionReceivedHandler = exceptionReceivedHandler ?? throw new ArgumentNullException(nameof(exceptionReceivedHandler));
        }

        /// <summary>How many messages the handler is given at once; at least 1, 1 by default.</summary>
        public int MaxConcurrentCalls
        {
            get { return _maxConcurrentCalls; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MaxConcurrentCalls must be at least 1.");
                }

                _maxConcurrentCalls = value;
            }
        }

        /// <summary>Deletes a message once the handler completes without throwing; true by default.</summary>
        public bool AutoComplete { get; set; } = true;

        internal Func<ExceptionReceivedEventArgs, Task> ExceptionReceivedHandler { get; }

        /// <summary>Hands the exception to the exception handler; a failing exception handler is ignored.</summary>
        internal async Task ReportAsync(Exception exception)
        {
            try
            {
                await ExceptionReceivedHandler(new ExceptionReceivedEventArgs(exception)).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }
    }
}
