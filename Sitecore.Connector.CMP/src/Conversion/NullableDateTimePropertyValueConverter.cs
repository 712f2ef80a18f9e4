/*
 * Formats a DateTime with DateUtil.ToIsoDate as given, with no UTC conversion. Null yields null,
 * and other types throw NotSupportedException.
 */
using System;
namespace Sitecore.Connector.CMP.Conversion
{
    internal class NullableDateTimePropertyValueConverter : IPropertyValueConverter
    {
        public string Convert(object value)
        {
            return value.AssertTypeAndConvert<DateTime?>(dateTimeValue =>
            {
                return DateUtil.ToIsoDate(dateTimeValue.Value, true, true);
            }, nameof(NullableDateTimePropertyValueConverter));
        }
    }
}
