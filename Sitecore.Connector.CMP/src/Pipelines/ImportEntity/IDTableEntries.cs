/*
 * Keeps the persistent ID table entry that links an entity identifier, under the configured
 * prefix, to its content item. When an earlier step has set args.Item, the entry is written or
 * corrected and nothing is looked up. Otherwise an existing entry's id is passed, with the
 * language and variant, to GetEntityVersionItem, whose result becomes args.Item. With no entry,
 * args.Item stays null for the next step.
 */
using System;
using Sitecore.Abstractions;
using Sitecore.Configuration;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.Data;
using Sitecore.Data.IDTables;
using Sitecore.Diagnostics;

namespace Sitecore.Connector.CMP.Pipelines.ImportEntity
{
    public class IDTableEntries : ImportEntityProcessor
    {
        private static CmpSettings _settings;
        private readonly BaseFactory _factory;
        private readonly SitecoreHelper _sitecoreHelper;

        public IDTableEntries(BaseFactory factory, BaseLog logger, CmpSettings cmpSettings, SitecoreHelper sitecoreHelper)
            : base(logger, cmpSettings)
        {
            _factory = factory;
            _settings = cmpSettings;
            _sitecoreHelper = sitecoreHelper;
        }

        public override void Process(ImportEntityPipelineArgs args, BaseLog logger)
        {
            Assert.IsNotNull(args.EntityIdentifier, "Could not get entity identifier.");

            if (args.Item != null)
            {
                // check if id table contains entity. if not or different id, add/replace in table.
                if (TryGetFromIDTable(args, out var itemId))
                {
                    if (args.Item.ID != itemId)
                    {
                        _sitecoreHelper.RemoveEntryFromIDTable(_settings.TableIDEntryCmpEntityIdentifierPrefix, args.EntityIdentifier);
                        _sitecoreHelper.AddEntryToIDTable(_settings.TableIDEntryCmpEntityIdentifierPrefix, args.EntityIdentifier,
                            args.Item.ID, args.Item.ParentID, null, default(TimeSpan));
                    }
                }
                else
                {
                    _sitecoreHelper.AddEntryToIDTable(_settings.TableIDEntryCmpEntityIdentifierPrefix, args.EntityIdentifier,
                        args.Item.ID, args.Item.ParentID, null, default(TimeSpan));
                }

                return;
            }

            // Reached only when no earlier step set an item; the assert below throws if the
            // database cannot be obtained.
            if (TryGetFromIDTable(args, out var id))
            {
                var database = _factory.GetDatabase(_settings.DatabaseName);
                Assert.IsNotNull(database, "Could not get the master database.");

                args.Item = _sitecoreHelper.GetEntityVersionItem(id, args.Language, args.VariantEntityIdentifier, database);
            }
        }

        #region Internals
        /// <summary>
        /// Returns false with ID.Null when no entry exists for this prefix and identifier, so the
        /// out value is always set.
        /// </summary>
        internal virtual bool TryGetFromIDTable(ImportEntityPipelineArgs args, out ID itemId)
        {
            var idTableEntry = _sitecoreHelper.GetEntryFromIDTable(_settings.TableIDEntryCmpEntityIdentifierPrefix, args.EntityIdentifier);
            if (idTableEntry == null)
            {
                itemId = ID.Null;
                return false;
            }

            itemId = idTableEntry.ID;
            return true;
        }
        #endregion
    }
}
