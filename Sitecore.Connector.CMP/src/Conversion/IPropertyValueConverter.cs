namespace Sitecore.Connector.CMP.Conversion
{
    /// <summary>
    /// Abstraction for property value converters.
    /// </summary>
    public interface IPropertyValueConverter
    {
        /// <summary>
        /// Converts a property value to its string representation.
        /// </summary>
        /// <param name="value">Property Value, value represented in the original type.</param>
        /// <returns>The string representation of the converted value.</returns>
        string Convert(object value);
    }
}
