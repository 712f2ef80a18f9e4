/*
 * Creates the item of an entity that no earlier step found: it is added under the bucket of the
 * entity mapping, from the mapping's template, named from the entity identifier, with the entity
 * identifier field set and the variant stamped on its version. An item found earlier is counted as
 * an update, a new one as an insert.
 */
using Sitecore.Abstractions;
using Sitecore.Connector.CMP.ConsumptionTracking;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.Data;
using Sitecore.Diagnostics;
using Sitecore.SecurityModel;

namespace Sitecore.Connector.CMP.Pipelines.ImportEntity
{
    public class EnsureItem : ImportEntityProcessor
    {
        private static CmpSettings _settings;
        private readonly BaseFactory _factory;
        private readonly CmpHelper _cmpHelper;
        private readonly SitecoreHelper _sitecoreHelper;

        public EnsureItem(BaseFactory factory, BaseLog logger, CmpSettings cmpSettings, CmpHelper cmpHelper, SitecoreHelper sitecoreHelper)
            : base(logger, cmpSettings)
        {
            _factory = factory;
            _settings = cmpSettings;
            _cmpHelper = cmpHelper;
            _sitecoreHelper = sitecoreHelper;
        }

        public override void Process(ImportEntityPipelineArgs args, BaseLog logger)
        {
            if (args.Item != null)
            {
                //[Consumption tracking] Track an updated entity
                Telemetry.TrackCMPUpdateEntity(args.ContentTypeIdentifier);
                return;
            }

            var database = _factory.GetDatabase(_settings.DatabaseName);
            Assert.IsNotNull(database, "Could not get the master database.");

            var cmpItemBucket = _cmpHelper.GetCmpItemBucket(args, database);
            Assert.IsNotNull(cmpItemBucket, "Could not find the item bucket. Check this field value in the configuration item.");
            Assert.IsTrue(ID.TryParse(args.EntityMappingItem[Constants.EntityMappingTemplateFieldId], out var templateId),
                "The template id is empty or invalid. Check this field value in the configuration item.");
            Assert.IsNotNull(args.EntityIdentifier, "Could not get entity identifier.");

            using (new SecurityDisabler())
            {
                var item = cmpItemBucket.Add(args.EntityIdentifier, new TemplateID(templateId));
                item.Editing.BeginEdit();
                item[Constants.EntityIdentifierFieldId] = args.EntityIdentifier;
                item.Editing.EndEdit();

                args.Item = _sitecoreHelper.GetEntityVersionItem(item.ID, args.Language, args.VariantEntityIdentifier, database);
            }

            //[Consumption tracking] Track an inserted entity
            Telemetry.TrackCMPInsertEntity(args.ContentTypeIdentifier);
        }
    }
}
