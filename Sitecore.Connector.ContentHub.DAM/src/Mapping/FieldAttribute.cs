/*
 * Copies asset details onto the attributes of an Image or General Link field. SetAttribute parses
 * the selection JSON into a case-insensitive dictionary. It reads the field kind from the "Root"
 * property of the object behind the setter delegate, then loads the mapping items for that kind,
 * each pairing a Content Hub attribute with a Sitecore attribute. Mapped keys found in the JSON
 * are set directly. Mapped keys missing from it are resolved against the full Content Hub entity
 * named by selected_asset_id, following dotted paths through entity properties and JSON tokens.
 * Values that come back null or blank are logged and not set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.Connector.ContentHub.DAM.Helper;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Stylelabs.M.Sdk.Contracts.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sitecore.Connector.ContentHub.DAM.Mapping
{
  public static class FieldAttribute
  {
    public static void SetAttribute(Action<string, string> setAttribute, string result)
    {
      // Uses the master database when no database is given.
      SetAttribute(setAttribute, result, Sitecore.Data.Database.GetDatabase(Constants.MasterDatabase));
    }

    public static void SetAttribute(Action<string, string> setAttribute, string result, Database database)
    {
      var dcResult = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      JsonConvert.PopulateObject(result, dcResult);

      var host = setAttribute.Target;
      // The delegate's Target must expose a public Root property, such as "image" or "link". A
      // delegate with no target, or a target without that property, throws here.
      var mFieldName = host.GetType().GetProperty(Constants.Root).GetValue(host, null).ToString();

      var mappingItems = GetMappingItems(database, mFieldName);

      // A lookup lets one Content Hub attribute feed several Sitecore attributes, and its keys
      // match without regard to case.
      var mappings = mappingItems.ToLookup(
        attribute => attribute[Constants.ContentHubAttribute],
        attribute => attribute[Constants.SitecoreAttribute],
        StringComparer.OrdinalIgnoreCase);

      var intersectKeys = dcResult.Keys.Intersect(mappings.Select(attribute => attribute.Key), StringComparer.OrdinalIgnoreCase);

      /* Mapping keys that are not present in the Content hub result. */
      var remainingKeys = mappings.Select(attribute => attribute.Key).Except(intersectKeys, StringComparer.OrdinalIgnoreCase);

      SetAttributeKeyValue(intersectKeys, dcResult, mappings, setAttribute, false);

      // Count() runs the deferred Except. The second pass, which calls Content Hub, happens only
      // when a mapped key is missing from the JSON.
      if (remainingKeys.Count() > 0)
      {
        SetAttributeKeyValue(remainingKeys, dcResult, mappings, setAttribute, true);
      }
    }

    public static void SetAttributeKeyValue(IEnumerable<string> keys, Dictionary<string, string> result, ILookup<string, string> mapping, Action<string, string> setAttribute, bool isContentHubKeys)
    {
      foreach (var attribute in keys)
      {
        foreach (var setValue in mapping[attribute])
        {
          string keyValue;
          if (isContentHubKeys)
          {
            /* Get Remaining keys from Content hub. */
            keyValue = GetAdditionalPropertyValue(attribute, DAMHelper.GetEntity(long.Parse(result[Constants.SelectedAssetId])));
          }
          else
          {
            keyValue = result[attribute];
          }

          // Null means no part of the dotted path named a property or a leaf value. Whitespace
          // means the value was found but is empty.
          if (keyValue == null)
          {
            Log.Error(BaseHelper.GetLogMessageText(Sitecore.Configuration.Settings.GetSetting("DAM.LogMessageTitle"),"(DAM Mapping) Error Attribute Mapping '" + attribute + "' to '" + setValue + "' "),setAttribute);
          }
          else if (String.IsNullOrWhiteSpace(keyValue))
          {
            Log.Error(BaseHelper.GetLogMessageText(Sitecore.Configuration.Settings.GetSetting("DAM.LogMessageTitle"),"(DAM Mapping) '" + setValue + "' Attribute Value is empty for Content Hub Asset " + result[Constants.SelectedAssetId] + " "),setAttribute);
          }
          else
          {
            setAttribute(setValue, keyValue);
          }
        }
      }
    }

    /// <summary>
    /// Tries the prefixes of a dotted key in turn, and the first prefix that names an entity
    /// property decides. For "a.b.c", it tries "a", then "a.b", then "a.b.c". A non-JSON property
    /// returns its value as a string, using CurrentUICulture when multi-language, and an empty
    /// string when the value is null. A JSON property is walked by GetJTokenPropertyValue. It
    /// returns null when no prefix matches.
    /// </summary>
    public static string GetAdditionalPropertyValue(string keys, Stylelabs.M.Sdk.Contracts.Base.IEntity entity)
    {
      var splitKeys = keys.Split('.').ToList();
      var cumKeys = GetCumulativeStringList(splitKeys).ToList();

      for (int i = 0; i < splitKeys.Count(); i++)
      {
        var cumKey = cumKeys[i];
        var propertyValue = entity.GetProperty(cumKey);
        if (propertyValue != null && !string.IsNullOrWhiteSpace(propertyValue.Name))
        {
          if (propertyValue.DataType.Name != Constants.JToken)
          {
            return propertyValue.IsMultiLanguage
              ? entity.GetPropertyValue(cumKey, System.Globalization.CultureInfo.CurrentUICulture)?.ToString() ?? string.Empty
              : entity.GetPropertyValue(cumKey)?.ToString() ?? string.Empty;
          }

          return GetJTokenPropertyValue(entity, splitKeys);
        }
      }

      return null;
    }

    private static string GetJTokenPropertyValue(Stylelabs.M.Sdk.Contracts.Base.IEntity entity, List<string> keys)
    {
      // Removes the first segment from the list the caller passed in. For ["a","b","c"], it takes
      // property "a" as a token, then selects "b", then "c".
      var entityObj = (JToken)entity.GetPropertyValue(keys[0]);
      keys.RemoveAt(0);

      foreach (var key in keys)
      {
        if (entityObj != null)
        {
          entityObj = entityObj.SelectToken(key);
        }
      }

      // Only a leaf token with no children yields a string. An object or array returns null, which
      // the caller logs as a mapping error.
      if (entityObj != null && !entityObj.Children().Any())
      {
        return entityObj?.ToString() ?? string.Empty;
      }

      return null;
    }

    /// <summary>
    /// Yields each running join of the segments: ["a","b","c"] gives "a", "a.b", "a.b.c".
    /// </summary>
    private static IEnumerable<string> GetCumulativeStringList(IEnumerable<string> keyList)
    {
      string cumString = "";
      foreach (var key in keyList)
      {
        if (string.IsNullOrWhiteSpace(cumString))
        {
          cumString = key;
          yield return key;
        }
        else
        {
          cumString = string.Join(".", new[] { cumString, key });
          yield return cumString;
        }
      }
    }

    private static IEnumerable<Item> GetMappingItems(Database database, string fieldName)
    {
      // Uses the kind-specific folder, or a fixed fallback item if that folder is missing, and
      // keeps only the children of the kind's template. The result is null when neither item
      // exists.
      IEnumerable<Item> mFieldMappingItems = (database.GetItem(GetMappingFolderGuid(fieldName)) ?? database.GetItem(Constants.LegacyMappingFolderGuid))?.Children?.Where(attribute => attribute.TemplateID == new ID(GetAttributeTemplateGuid(fieldName)));

      if (mFieldMappingItems == null)
      {
        Log.Error(BaseHelper.GetLogMessageText(Sitecore.Configuration.Settings.GetSetting("DAM.LogMessageTitle"),"(DAM Mapping) Please check your 'Image Field' or 'General Link Field' DAM mapping folder is available on /sitecore/system/Modules/DAM/Config/Mapping/ "),fieldName);
        return Enumerable.Empty<Item>();
      }

      foreach (var field in mFieldMappingItems)
      {
        // Both checks can log for the same item, once per language version.
        if (String.IsNullOrWhiteSpace(field[Constants.SitecoreAttribute]))
        {
          Log.Error(BaseHelper.GetLogMessageText(Sitecore.Configuration.Settings.GetSetting("DAM.LogMessageTitle"),$@"(DAM Mapping) Empty Sitecore Attribute Mapping Field Value on Item: '{field.Paths.FullPath}' Language: '{field.Language}' Version '{field.Version}'. Please update the field value for this item language version."),field);
        }

        if (String.IsNullOrWhiteSpace(field[Constants.ContentHubAttribute]))
        {
          Log.Error(BaseHelper.GetLogMessageText(Sitecore.Configuration.Settings.GetSetting("DAM.LogMessageTitle"),$@"(DAM Mapping) Empty Content Hub Attribute Mapping Field Value on Item: '{field.Paths.FullPath}' Language: '{field.Language}' Version '{field.Version}'. Please update the field value for this item language version."),field);
        }
      }

      // This deferred filter is re-evaluated each time it is enumerated. It drops items with
      // either mapping field blank.
      mFieldMappingItems = mFieldMappingItems.Where(attribute => !string.IsNullOrWhiteSpace(attribute[Constants.SitecoreAttribute]) && !string.IsNullOrWhiteSpace(attribute[Constants.ContentHubAttribute]));

      return mFieldMappingItems;
    }

    private static string GetMappingFolderGuid(string name)
    {
      // "link", matched without regard to case, selects the link folder and template. Any other
      // name, including "image", gets the other pair.
      if (name.Equals(Constants.XmlLinkRoot, StringComparison.OrdinalIgnoreCase))
      {
        return Constants.LinkFieldMappingFolderGuid;
      }

      return Constants.ImageFieldMappingFolderGuid;
    }

    private static string GetAttributeTemplateGuid(string name)
    {
      if (name.Equals(Constants.XmlLinkRoot, StringComparison.OrdinalIgnoreCase))
      {
        return Constants.LinkFieldAttributeTemplateGuid;
      }
      return Constants.ImageFieldAttributeTemplateGuid;
    }
  }
}
