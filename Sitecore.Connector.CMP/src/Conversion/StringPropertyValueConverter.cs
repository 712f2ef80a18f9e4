/*
 * Returns a string input unchanged and null as null, and throws NotSupportedException for any
 * other type.
 */
namespace Sitecore.Connector.CMP.Conversion
{
    internal class StringPropertyValueConverter : IPropertyValueConverter
    {
        public string Convert(object value)
        {
            return value.AssertTypeAndConvert<string>(stringValue => stringValue, nameof(StringPropertyValueConverter));
        }
    }
}
