/*
 * Converts a DateTimeOffset to its UTC moment and formats that with DateUtil.ToIsoDate. Null
 * yields null, and other types throw NotSupportedException.
 */
using System;
namespace Sitecore.Connector.CMP.Conversion
{
    internal class NullableDateTimeOffsetPropertyValueConverter : IPropertyValueConverter
    {
        public string Convert(object value)
        {
            return value.AssertTypeAndConvert<DateTimeOffset?>(dateTimeOffset =>
            {
                return DateUtil.ToIsoDate(dateTimeOffset.Value.UtcDateTime, true, true);
            }, nameof(NullableDateTimeOffsetPropertyValueConverter));
        }
    }
}
