namespace Sitecore.Connector.CMP.Conversion
{
    internal class NullableDecimalPropertyValueConverter : IPropertyValueConverter
    {
        public string Convert(object value)
        {
            return value.AssertTypeAndConvert<decimal?>(decimalValue =>
            {
                // Formatting uses the current culture, so 1.5 may be written as "1,5".
                return decimalValue.HasValue ? decimalValue.ToString() : "0";
            }, nameof(NullableDecimalPropertyValueConverter));
        }
    }
}
