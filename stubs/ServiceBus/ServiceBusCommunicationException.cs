// Part of the message-bus stand-in: raised when a namespace cannot be reached, that is when its
// folder is missing.
using System;

namespace Microsoft.Azure.ServiceBus
{
    public class ServiceBusCommunicationException : Exception
    {
        public ServiceBusCommunicationException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
