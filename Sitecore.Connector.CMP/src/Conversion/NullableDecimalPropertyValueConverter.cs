/*
 * Turns a nullable decimal property value into field text through a type-checked conversion
 * helper.
 */
using System.Globalization;

namespace Sitecore.Connector.CMP.Conversion
{
    internal class NullableDecimalPropertyValueConverter : IPropertyValueConverter
    {
        public string Convert(object value)
        {
            // A null decimal gives "0", so a missing value and a real zero produce the same text.
            return value.AssertTypeAndConvert<decimal?>(decimalValue =>
            {
                // Formatting uses the invariant culture, so 1.5 is always written as "1.5".
                return decimalValue.HasValue ? decimalValue.Value.ToString(CultureInfo.InvariantCulture) : "0";
            }, nameof(NullableDecimalPropertyValueConverter));
        }
    }
}
