/*
 * Converts a boxed bool to "1" for true and an empty string for false. Null yields null, and other
 * types throw.
 */
namespace Sitecore.Connector.CMP.Conversion
{
    internal class NullableBooleanPropertyValueConverter : IPropertyValueConverter
    {
        public string Convert(object value)
        {
            return value.AssertTypeAndConvert<bool?>(booleanValue =>
            {
                return booleanValue == true ? "1" : string.Empty;
            }, nameof(NullableBooleanPropertyValueConverter));
        }
    }
}
