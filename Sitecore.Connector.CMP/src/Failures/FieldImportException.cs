/*
 * Exception for a property that cannot be imported, thrown by CmpConverterMapper when a property
 * is missing from the entity definition. It offers the usual constructors plus the one that
 * serialization needs.
 */
using System;
using System.Runtime.Serialization;

namespace Sitecore.Connector.CMP.Failures
{
    [Serializable]
    public class FieldImportException : Exception
    {
        public FieldImportException()
        {
        }

        public FieldImportException(string message)
            : base(message)
        {
        }

        public FieldImportException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FieldImportException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
