using Stylelabs.M.Sdk.Contracts.Base;

namespace Sitecore.Connector.CMP.Models
{
    /// <summary>
    /// Represents a detailed information about CMP entity which relation to Sitecore item
    /// </summary>
    public class CmpEntityModel
    {
        /// <summary>
        /// Gets or sets the CMP entity identifier
        /// </summary>
        public string EntityIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the CMP entity internal identifier
        /// </summary>
        public long EntityId { get; set; }

        /// <summary>
        /// Gets or sets the CMP entity definition name
        /// </summary>
        public string EntityDefinition { get; set; }


        /// <summary>
        /// Gets or sets the CMP entity
        /// </summary>
        public IEntity Entity { get; set; }
    }
}
