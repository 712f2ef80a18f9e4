/*
 * Turns any Newtonsoft JToken, whether object, array or value, into its ToString text. Null yields
 * null, and other types throw.
 */
using Newtonsoft.Json.Linq;
namespace Sitecore.Connector.CMP.Conversion
{
    internal class NullableJsonPropertyValueConverter : IPropertyValueConverter
    {
        public string Convert(object value)
        {
            return value.AssertTypeAndConvert<JToken>(jsonValue =>
            {
                return jsonValue.ToString();
            }, nameof(NullableJsonPropertyValueConverter));
        }
    }
}
