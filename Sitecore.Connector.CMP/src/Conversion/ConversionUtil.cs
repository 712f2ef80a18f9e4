/*
 * Shared guard for the value converters: null passes through as null, a value of type T goes to
 * valueConverter, and any other value throws NotSupportedException naming converterName.
 */
using System;

namespace Sitecore.Connector.CMP.Conversion
{
    internal static class ConversionUtil
    {
        public static string AssertTypeAndConvert<T>(this object value, Func<T, string> valueConverter, string converterName)
        {
            if (value == null)
            {
                return null;
            }

            if (value is T tValue)
            {
                return valueConverter(tValue);
            }

            throw new NotSupportedException($"The {converterName} supports only {typeof(T).Name} values.");
        }
    }
}
