/*
 * Tags an imported item from taxonomy values on the related content hub entity, and then drops
 * tags that no longer apply. For each tag field mapping under the entity mapping item, the code
 * reads the relation name, the field name and two option IDs. GetFieldValuesByTagOption turns the
 * option IDs into two flags and fetches the values through CmpHelper. SitecoreHelper then turns
 * those values into tags and applies them to args.Item. Every tag received is collected across all
 * mappings, and that list is passed to the removal step once the loop ends. A failure in one
 * mapping is logged and stored in args.Exception, but the other mappings and the removal step
 * still run.
 */
using Sitecore.Abstractions;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.ContentTagging.Core.Models;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.SecurityModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sitecore.Connector.CMP.Pipelines.ImportEntity
{
    public class SaveTagValues : ImportEntityProcessor
    {
        /// <summary>
        /// The settings supply the title used on every log message written here.
        /// </summary>
        private static CmpSettings _settings;
        private readonly SitecoreHelper _sitecoreHelper;
        private readonly CmpHelper _cmpHelper;

        public SaveTagValues(BaseLog logger, SitecoreHelper sitecoreHelper, CmpHelper cmpHelper, CmpSettings settings)
            : base(logger, settings)
        {
            _settings = settings;
            _sitecoreHelper = sitecoreHelper;
            _cmpHelper = cmpHelper;
        }

        /// <summary>
        /// Both asserts throw when Item or Language is null, and the base Process(args) then
        /// catches the exception and aborts the pipeline.
        /// </summary>
        public override void Process(ImportEntityPipelineArgs args, BaseLog logger)
        {
            Assert.IsNotNull(args.Item, "The item is null.");
            Assert.IsNotNull(args.Language, "The language is null.");

            // SecurityDisabler lets the item be tagged whatever rights the context user has.
            // LanguageSwitcher makes field reads and writes go to args.Language.
            using (new SecurityDisabler())
            using (new LanguageSwitcher(args.Language))
            {
                TryContentTagging(args);
            }
        }

        internal virtual void TryContentTagging(ImportEntityPipelineArgs args)
        {
            // Collect tags for being able to remove unnecessary (no longer tagged) CMP tags.
            List<Tag> allTags = new List<Tag>();
            // Only direct children that use the tag field mapping template are read, and other
            // children of the mapping item are ignored.
            var tagFieldMappings = args.EntityMappingItem.Children.Where(i => i.TemplateID == Constants.TagFieldMappingTemplateId);
            foreach (Item tagFieldMapping in tagFieldMappings)
            {
                string cmpRelationName = tagFieldMapping[Constants.RelationFieldMappingCmpRelationFieldNameFieldId];
                string cmpFieldName = tagFieldMapping[Constants.FieldMappingCmpFieldNameFieldId];

                string sitecoreTagNameOption = tagFieldMapping[Constants.TagNameOptionId];
                string sitecoreNonLeafNodeOption = tagFieldMapping[Constants.NonLeafNodeOptionId];
                string customTaxonomyProviderName = tagFieldMapping[Constants.CustomTaxonomyProviderNameFieldId];
                // The custom taxonomy provider name is the only setting that may be empty. It is
                // passed on to CreateTags whatever its value.
                if (string.IsNullOrEmpty(cmpRelationName) || string.IsNullOrEmpty(cmpFieldName)
                    || string.IsNullOrEmpty(sitecoreTagNameOption) || string.IsNullOrEmpty(sitecoreNonLeafNodeOption))
                {
                    Logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, string.Format("Configuration of the field mapping '{0}' is incorrect. Required fields are not specified.",
                        tagFieldMapping.ID)), this);
                    continue;
                }

                // Each mapping runs in its own try block, so an exception records args.Exception
                // and moves on to the next mapping without aborting the pipeline.
                try
                {
                    List<string> cmpTagFieldValues = this.GetFieldValuesByTagOption(args, cmpRelationName, cmpFieldName,
                        sitecoreTagNameOption, sitecoreNonLeafNodeOption);

                    // A null result means an option ID was invalid, and an empty result means
                    // there is nothing to tag. Either way nothing is added to allTags from this
                    // mapping.
                    if (cmpTagFieldValues == null || cmpTagFieldValues.Count == 0) continue;

                    IEnumerable<Tag> receivedTags = this._sitecoreHelper.CreateTags(cmpTagFieldValues, customTaxonomyProviderName);
                    this._sitecoreHelper.TagContent(args.Item, receivedTags);

                    foreach (Tag receivedTag in receivedTags)
                    {
                        allTags.Add(receivedTag);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, string.Format("An error occured during tagging '{0}' field value(s) to '{1}' item. Field mapping ID: '{2}'.",
                        cmpFieldName, args.Item.Name, tagFieldMapping.ID)), ex, this);
                    args.Exception = ex;
                }
            }

            // This step runs even when some mappings failed or were skipped. It receives only the
            // tags gathered from mappings that were tagged.
            try
            {
                this._sitecoreHelper.RemoveUnnecessaryTagFromContent(args.Item, allTags);
            }
            catch (Exception ex)
            {
                Logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, "An error occured during to check and remove the Sitecore tagging of the item: '" + args.Item.Name + "', that there are no longer been tagged."), ex, this);
                args.Exception = ex;
            }
        }

        /// <summary>
        /// Maps the two option IDs to two flags and returns the relation property values, or null
        /// when either option is not a recognised ID. For example, EnableNonLeafNodeId together
        /// with FullPathNameId calls GetRelationPropertyValues with full path names on and non-leaf
        /// nodes on.
        /// </summary>
        internal virtual List<string> GetFieldValuesByTagOption(
            ImportEntityPipelineArgs args,
            string cmpRelationName,
            string cmpFieldName,
            string sitecoreTagNameOption,
            string sitecoreNonLeafNodeOption)
        {
            ID sitecoreTypeOfTagNaming = null;
            ID sitecoreTypeOfNonLeafNodeUse = null;
            bool isUseFullPathName;
            bool isUseNonLeafNode;

            // A value that does not parse as a Guid leaves its ID null. It then matches neither
            // constant below, so the method logs an error and returns null.
            if (Guid.TryParse(sitecoreTagNameOption, out _))
            {
                sitecoreTypeOfTagNaming = new ID(sitecoreTagNameOption);
            }
            if (Guid.TryParse(sitecoreNonLeafNodeOption, out _))
            {
                sitecoreTypeOfNonLeafNodeUse = new ID(sitecoreNonLeafNodeOption);
            }

            // The non-leaf option is checked first, so when both options are invalid only one
            // error is logged.
            if (sitecoreTypeOfNonLeafNodeUse == Constants.EnableNonLeafNodeId)
            {
                isUseNonLeafNode = true;
            }
            else if (sitecoreTypeOfNonLeafNodeUse == Constants.DisableNonLeafNodeId)
            {
                isUseNonLeafNode = false;
            }
            else
            {
                Logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, "Invalid Tag Name Option - '" + sitecoreTagNameOption + "'"), this);
                return null;
            }


            if (sitecoreTypeOfTagNaming == Constants.FullPathNameId)
            {
                isUseFullPathName = true;
            }
            else if (sitecoreTypeOfTagNaming == Constants.NodeNameId)
            {
                isUseFullPathName = false;
            }
            else
            {
                Logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, "Invalid Tag Name Option - '" + sitecoreTagNameOption + "'"), this);
                return null;
            }

            return this._cmpHelper.GetRelationPropertyValues(args, cmpRelationName, cmpFieldName, isUseFullPathName, isUseNonLeafNode);
        }
    }
}
