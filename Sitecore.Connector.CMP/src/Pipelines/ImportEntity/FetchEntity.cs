/*
 * Loads the hub entity named by the message's target_id user property and fills the args the later
 * steps read: the entity and its definition, the content type, the config item, the language, the
 * identifiers and the entity mapping. A variant (the child of ContentToContentVariant) keeps its
 * own identifier as the variant identifier, and its parent is the root. The root is then followed
 * up its ContentToContentLocalization parents, so a localization is imported into its original's
 * item, and the root's identifier is the entity identifier.
 */
using System;
using System.Globalization;
using System.Linq;
using Sitecore.Abstractions;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.Data.Managers;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Stylelabs.M.Sdk.Contracts.Base;

namespace Sitecore.Connector.CMP.Pipelines.ImportEntity
{
    public class FetchEntity : ImportEntityProcessor
    {
        private static CmpSettings _settings;
        private readonly BaseFactory _factory;
        private readonly CmpHelper _cmpHelper;

        public FetchEntity(BaseFactory factory, BaseLog logger, CmpSettings cmpSettings, CmpHelper cmpHelper)
            : base(logger, cmpSettings)
        {
            _factory = factory;
            _settings = cmpSettings;
            _cmpHelper = cmpHelper;
        }

        public override void Process(ImportEntityPipelineArgs args, BaseLog logger)
        {
            Assert.IsTrue(args.BusMessage.UserProperties.TryGetValue("target_id", out var targetId) && targetId != null,
                "The message has no target_id user property.");

            // The retrying lookup asserts that the entity exists.
            var entity = _cmpHelper.GetEntity(Convert.ToInt64(targetId, CultureInfo.InvariantCulture), logger);
            args.Entity = entity;
            args.EntityDefinition = entity.GetEntityDefinitionAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            args.ContentTypeIdentifier = _cmpHelper.GetEntityDefinitionType(entity);
            args.ConfigItem = BaseHelper.GetConfigItem(_factory, _settings);
            Assert.IsNotNull(args.ConfigItem, "Cannot get the config item.");
            args.Language = GetLanguage(entity, logger);

            var root = entity;
            var variantParentId = GetParentId(entity, RelationTypes.ContentToContentVariant);
            if (variantParentId.HasValue)
            {
                args.VariantEntityIdentifier = entity.Identifier;
                root = _cmpHelper.GetEntity(variantParentId.Value, logger);
            }

            // The number of steps is capped, so a cycle of localizations cannot loop forever.
            for (var i = 0; i < _settings.MaxRootLocalizationRecursion; i++)
            {
                var originalId = GetParentId(root, RelationTypes.ContentToContentLocalization);
                if (!originalId.HasValue)
                {
                    break;
                }

                root = _cmpHelper.GetEntity(originalId.Value, logger);
            }

            args.EntityIdentifier = root.Identifier;
            args.EntityMappingItem = _cmpHelper.GetEntityMappingItem(args);
        }

        /// <summary>
        /// The culture named by the ValueName of the entity's LocalizationToContent parent, else
        /// the default language.
        /// </summary>
        internal virtual Language GetLanguage(IEntity entity, BaseLog logger)
        {
            var localizationId = GetParentId(entity, RelationTypes.LocalizationToContent);
            if (!localizationId.HasValue)
            {
                return LanguageManager.DefaultLanguage;
            }

            var cultureName = _cmpHelper.GetEntity(localizationId.Value, logger).GetPropertyValue("ValueName") as string;
            return string.IsNullOrWhiteSpace(cultureName) ? LanguageManager.DefaultLanguage : Language.Parse(cultureName);
        }

        private static long? GetParentId(IEntity entity, string relationName)
        {
            var parentIds = entity.GetRelation(relationName, RelationRole.Child)?.GetIds();
            return parentIds == null || parentIds.Count == 0 ? (long?)null : parentIds.First();
        }
    }
}
