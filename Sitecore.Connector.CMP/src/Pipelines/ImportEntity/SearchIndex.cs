/*
 * Searches the item bucket for the entity's content type for an item whose EntityIdentifier field
 * equals the incoming identifier. A hit's id goes, with the language and variant, to
 * GetEntityVersionItem, whose result becomes args.Item, while a miss leaves args.Item null. It
 * runs only when no earlier step set an item. Any mapping item it resolves is stored on args for
 * later steps.
 */
using System;
using Sitecore.Abstractions;
using Sitecore.Configuration;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.Data;
using Sitecore.Diagnostics;

namespace Sitecore.Connector.CMP.Pipelines.ImportEntity
{
    public class SearchIndex : ImportEntityProcessor
    {
        private static CmpSettings _settings;
        private readonly BaseFactory _factory;
        private readonly CmpHelper _cmpHelper;
        private readonly SitecoreHelper _sitecoreHelper;

        public SearchIndex(BaseFactory factory, BaseLog logger, CmpSettings cmpSettings, CmpHelper cmpHelper, SitecoreHelper sitecoreHelper)
            : base(logger, cmpSettings)
        {
            _factory = factory;
            _settings = cmpSettings;
            _cmpHelper = cmpHelper;
            _sitecoreHelper = sitecoreHelper;
        }

        public override void Process(ImportEntityPipelineArgs args, BaseLog logger)
        {
            // No need to search if item already found in bucket or Id table
            if (args.Item != null)
            {
                return;
            }
            // Resolved only if not already set, because the bucket lookup below depends on it; the
            // assert throws when no mapping exists for the content type.
            if (args.EntityMappingItem == null)
            {
                args.EntityMappingItem = _cmpHelper.GetEntityMappingItem(args);
            }

            Assert.IsNotNull(args.EntityMappingItem, "Could not find any Entity Mapping item for the Entity Type (Schema): " + args.ContentTypeIdentifier);

            var database = _factory.GetDatabase(_settings.DatabaseName);
            Assert.IsNotNull(database, "Could not get the master database.");

            // Each Assert throws on null, so a missing bucket or identifier stops the run before
            // the search.
            var cmpItemBucket = _cmpHelper.GetCmpItemBucket(args, database);
            Assert.IsNotNull(cmpItemBucket, "Could not find the item bucket. Check this field value in the configuration item.");
            Assert.IsNotNull(args.EntityIdentifier, "Could not get entity identifier.");

            if (_sitecoreHelper.SearchItemUnderItemBucket("EntityIdentifier", args.EntityIdentifier, cmpItemBucket, out var itemId))
            {
                args.Item = _sitecoreHelper.GetEntityVersionItem(itemId, args.Language, args.VariantEntityIdentifier, database);
            }
        }
    }
}
