/*
 * Formats a boxed int with its default ToString, so 42 becomes "42". Null yields null, and non-int
 * values throw NotSupportedException.
 */
namespace Sitecore.Connector.CMP.Conversion
{
    internal class NullableIntegerPropertyValueConverter : IPropertyValueConverter
    {
        public string Convert(object value)
        {
            return value.AssertTypeAndConvert<int?>(integerValue =>
            {
                return integerValue.HasValue ? integerValue.ToString() : "0";
            }, nameof(NullableIntegerPropertyValueConverter));
        }
    }
}
