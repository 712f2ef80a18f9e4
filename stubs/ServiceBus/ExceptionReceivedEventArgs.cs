// Part of the message-bus stand-in: what a message handler's exception handler is given.
using System;

namespace Microsoft.Azure.ServiceBus
{
    public class ExceptionReceivedEventArgs : EventArgs
    {
        public ExceptionReceivedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
