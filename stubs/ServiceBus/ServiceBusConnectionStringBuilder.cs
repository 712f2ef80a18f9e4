// Part of the message-bus stand-in: reads
// "Endpoint=sb://<host>/;SharedAccessKeyName=..;SharedAccessKey=..;EntityPath=<topic>".
// Keys match case-insensitively; only the endpoint host and the entity path are used.
using System;

namespace Microsoft.Azure.ServiceBus
{
    public class ServiceBusConnectionStringBuilder
    {
        public ServiceBusConnectionStringBuilder(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentException("The connection string is empty.", nameof(connectionString));
            }

            string endpoint = null;
            foreach (var part in connectionString.Split(';'))
            {
                if (part.Trim().Length == 0)
                {
                    continue;
                }

                var equals = part.IndexOf('=');
                if (equals <= 0)
                {
                    throw new ArgumentException("The connection string part '" + part + "' is not key=value.", nameof(connectionString));
                }

                var key = part.Substring(0, equals).Trim();
                var value = part.Substring(equals + 1).Trim();
                if (key.Equals("Endpoint", StringComparison.OrdinalIgnoreCase))
                {
                    endpoint = value;
                }
                else if (key.Equals("EntityPath", StringComparison.OrdinalIgnoreCase))
                {
                    EntityPath = value;
                }
            }

            Uri uri;
            if (endpoint == null || !Uri.TryCreate(endpoint, UriKind.Absolute, out uri) || uri.Host.Length == 0)
            {
                throw new ArgumentException("The connection string names no Endpoint of the form sb://<host>/.", nameof(connectionString));
            }

            Host = uri.Host;
        }

        /// <summary>The endpoint's host (lower case), which names the namespace folder.</summary>
        internal string Host { get; }

        /// <summary>The topic; null when the connection string names none.</summary>
        internal string EntityPath { get; }
    }
}
