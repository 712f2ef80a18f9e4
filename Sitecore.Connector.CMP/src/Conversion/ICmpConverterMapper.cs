/*
 * Contract for turning one named property value of an entity definition into its string form.
 */
using Stylelabs.M.Sdk.Contracts.Base;

namespace Sitecore.Connector.CMP.Conversion
{
    public interface ICmpConverterMapper
    {
        string Convert(IEntityDefinition entityDefinition, string propertyName, object propertyValue);
    }
}
