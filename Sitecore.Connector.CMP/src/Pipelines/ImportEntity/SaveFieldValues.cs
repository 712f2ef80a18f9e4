/*
 * Writes the entity's mapped values into the item, in the args language. Each field mapping under
 * the entity mapping item names a hub property and an item field; the property value is turned
 * into field text by the converter mapper. Each relation field mapping also names a relation; the
 * property values of the related entities are joined with the configured separator. A failure in
 * one mapping is logged and stored in args.Exception, and the other mappings still run.
 */
using System;
using System.Globalization;
using System.Linq;
using Sitecore.Abstractions;
using Sitecore.Connector.CMP.Conversion;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.SecurityModel;

namespace Sitecore.Connector.CMP.Pipelines.ImportEntity
{
    public class SaveFieldValues : ImportEntityProcessor
    {
        private static CmpSettings _settings;
        private readonly CmpHelper _cmpHelper;
        private readonly ICmpConverterMapper _mapper;

        public SaveFieldValues(BaseLog logger, CmpSettings settings, CmpHelper cmpHelper, ICmpConverterMapper mapper)
            : base(logger, settings)
        {
            _settings = settings;
            _cmpHelper = cmpHelper;
            _mapper = mapper;
        }

        public override void Process(ImportEntityPipelineArgs args, BaseLog logger)
        {
            Assert.IsNotNull(args.Item, "The item is null.");
            Assert.IsNotNull(args.Language, "The language is null.");

            // LanguageSwitcher also sets the UI culture that multi-language values are read in.
            using (new SecurityDisabler())
            using (new LanguageSwitcher(args.Language))
            {
                args.Item.Editing.BeginEdit();
                foreach (Item fieldMapping in args.EntityMappingItem.Children.Where(i => i.TemplateID == Constants.FieldMappingTemplateId))
                {
                    TrySaveFieldValue(args, fieldMapping, null);
                }

                foreach (Item relationFieldMapping in args.EntityMappingItem.Children.Where(i => i.TemplateID == Constants.RelationFieldMappingTemplateId))
                {
                    TrySaveFieldValue(args, relationFieldMapping, relationFieldMapping[Constants.RelationFieldMappingCmpRelationFieldNameFieldId]);
                }

                args.Item.Editing.EndEdit();
            }
        }

        /// <summary>
        /// Saves one mapping: the entity's own property when no relation is given, else the joined
        /// values of the related entities.
        /// </summary>
        internal virtual void TrySaveFieldValue(ImportEntityPipelineArgs args, Item fieldMapping, string cmpRelationName)
        {
            string cmpFieldName = fieldMapping[Constants.FieldMappingCmpFieldNameFieldId];
            string sitecoreFieldName = fieldMapping[Constants.FieldMappingSitecoreFieldNameFieldId];
            if (string.IsNullOrEmpty(cmpFieldName) || string.IsNullOrEmpty(sitecoreFieldName) || cmpRelationName == string.Empty)
            {
                Logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, string.Format("Configuration of the field mapping '{0}' is incorrect. Required fields are not specified.",
                    fieldMapping.ID)), this);
                return;
            }

            try
            {
                if (cmpRelationName == null)
                {
                    var property = args.Entity.GetProperty(cmpFieldName);
                    // A property the entity does not have is reported by the mapper.
                    var value = property == null ? null
                        : property.IsMultiLanguage ? args.Entity.GetPropertyValue(cmpFieldName, CultureInfo.CurrentUICulture)
                        : args.Entity.GetPropertyValue(cmpFieldName);
                    args.Item[sitecoreFieldName] = _mapper.Convert(args.EntityDefinition, cmpFieldName, value);
                }
                else
                {
                    args.Item[sitecoreFieldName] = string.Join(_settings.RelationFieldMappingSeparator,
                        _cmpHelper.TryMapRelationPropertyValues(args, cmpRelationName, cmpFieldName));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, string.Format("An error occured during saving '{0}' field value to '{1}' field of '{2}' item. Field mapping ID: '{3}'.",
                    cmpFieldName, sitecoreFieldName, args.Item.Name, fieldMapping.ID)), ex, this);
                args.Exception = ex;
            }
        }
    }
}
