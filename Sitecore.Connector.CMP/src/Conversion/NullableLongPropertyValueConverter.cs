/*
 * Formats a boxed long with the current culture's number format, so 42 becomes "42" and negatives
 * use the culture's sign. Null yields null, and other types throw.
 */
using System.Globalization;

namespace Sitecore.Connector.CMP.Conversion
{
    internal class NullableLongPropertyValueConverter : IPropertyValueConverter
    {
        public string Convert(object value)
        {
            return value.AssertTypeAndConvert<long>(longValue =>
            {
                var info = NumberFormatInfo.CurrentInfo;
                return longValue.ToString(info);
            }, nameof(NullableLongPropertyValueConverter));
        }
    }
}
