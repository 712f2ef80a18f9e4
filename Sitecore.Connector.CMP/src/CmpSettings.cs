/*
 * Exposes the connector's configuration as typed read-only properties, each evaluated on every
 * access from the injected settings store. Plain settings fall back to a built-in default when
 * absent. The service bus paths, the subscription name and the hub connection string come from
 * connection strings and have no default here. Every property is virtual, so a subclass can
 * replace any single value.
 */
using Sitecore.Abstractions;
using Sitecore.Diagnostics;

namespace Sitecore.Connector.CMP
{
    public class CmpSettings
    {
        private readonly BaseSettings _settings;

        public CmpSettings(BaseSettings settings)
        {
            // Rejecting null here lets every property read _settings without its own check.
            Assert.ArgumentNotNull(settings, nameof(settings));

            _settings = settings;
        }

        /// <summary>
        /// InitializeServiceBus uses this as the window in which repeated receive exceptions of one
        /// aggregated type are counted rather than logged.
        /// </summary>
        public virtual int AggregationIntervalTimeInSeconds => _settings.GetIntSetting("ServiceBus.AggregationIntervalTimeInSeconds", 60);

        /// <summary>
        /// This names the pipeline that InitializeServiceBus runs for each incoming message.
        /// </summary>
        public virtual string ImportEntityPipelineName => _settings.GetSetting("CMP.ImportEntityPipelineName", "cmp.importEntity");

        public virtual string FieldConverterMapperName => _settings.GetSetting("CMP.FieldConverterMapperName", "cmp.fieldConverterMapper");

        public virtual string ItemIdToEntityIdentifierCacheInstanceName => _settings.GetSetting("CMP.ItemIdToEntityIdentifierCacheInstanceName", "CMP.ItemIdToEntityIdentifier");

        public virtual string PropertyDefinitionTypeAttributeName => _settings.GetSetting("CMP.PropertyDefinitionTypeAttributeName", "propertyDefinitionType");

        public virtual string LogMessageTitle => _settings.GetSetting("CMP.LogMessageTitle", "[Sitecore Connect for Content Hub]");

        public virtual string PropertyParentRelation => _settings.GetSetting("CMP.PropertyParentRelation", "ToSelf");

        public virtual double CacheEntryExpirationTimeInSeconds => _settings.GetDoubleSetting("CMP.CacheEntryExpirationTimeInSeconds", 60);

        public virtual int ThreadRetryWaitMilliseconds => _settings.GetIntSetting("CMP.ThreadRetryWaitMilliseconds", 500);

        public virtual int ThreadRetryNumber => _settings.GetIntSetting("CMP.ThreadRetryNumber", 24);

        public virtual int MaxRootLocalizationRecursion => _settings.GetIntSetting("CMP.MaxRootLocalizationRecursion", 5);

        public virtual int CachedItemTaxonomyProviderExpirationTime => _settings.GetIntSetting("CMP.CachedItemTaxonomyProviderExpirationTime", 60);

        /// <summary>
        /// BaseHelper.GetConfigItem loads the connector's config item from this database.
        /// </summary>
        public virtual string DatabaseName => _settings.GetSetting("Sitecore.DatabaseName", "master");

        public virtual string RelationFieldMappingSeparator => _settings.GetSetting("Sitecore.RelationFieldMappingSeparator", ", ");

        public virtual string DefaultTaxonomyProviderName => _settings.GetSetting("Sitecore.DefaultTaxonomyProvider", "DefaultTaxonomyProvider");

        public virtual string DefaultTaggerName => _settings.GetSetting("Sitecore.DefaultTagger", "DefaultTagger");

        public virtual string NodeNameSeparator => _settings.GetSetting("Sitecore.NodeNameSeparator", ".");

        public virtual string IDTableName => _settings.GetSetting("Sitecore.IDTableName", "IDTable");

        /// <summary>
        /// CleanupIDTableEntries lists and removes IDTable entries by this prefix.
        /// </summary>
        public virtual string TableIDEntryCmpEntityIdentifierPrefix => _settings.GetSetting("Sitecore.TableIDEntry.CMPEntityIdentifierPrefix", "CONN_CMP_ENTITY_IDENTIFIER");

        /// <summary>
        /// Unlike the settings above, these four values take no fallback default in this class.
        /// InitializeServiceBus passes the In and Out paths straight to
        /// ServiceBusConnectionStringBuilder.
        /// </summary>
        public virtual string ServiceBusEntityPathIn => _settings.GetConnectionString("CMP.ServiceBusEntityPathIn");

        public virtual string ServiceBusEntityPathOut => _settings.GetConnectionString("CMP.ServiceBusEntityPathOut");

        public virtual string ServiceBusSubscriptionName => _settings.GetConnectionString("CMP.ServiceBusSubscription");

        public virtual string ContentHubConnectionString => _settings.GetConnectionString("CMP.ContentHub");
    }
}
