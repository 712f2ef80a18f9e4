// Part of the hub stand-in: the hub itself, one JSON file per hub host,
// App_Data/hub/<host>.json under the app base directory, read for each call and written on save.
//
// Format (names of definitions, properties, relations, roles and cultures match case-insensitively):
//   definitions[]: name; properties[] of { name, type, multiLanguage (optional, default false) },
//                  type one of String, Boolean, Integer, Long, Decimal, DateTime, DateTimeOffset,
//                  Json; relations[] of { name, role }, role the side this definition is on,
//                  Parent or Child (a self relation lists both).
//   entities[]:    id; identifier; definition (its name); properties: name -> value (plain JSON;
//                  dates as ISO 8601 text; a multi-language property holds an object of culture
//                  name -> value); relations: name -> { role -> ids } (the ids on the Child side
//                  are the parents, on the Parent side the children; one end is enough, both ends
//                  are read); extension: a JSON object (optional).
// Example: an asset with a multi-language title and one public link.
//   { "definitions": [
//       { "name": "M.Asset",
//         "properties": [ { "name": "FileName", "type": "String" },
//                         { "name": "Title", "type": "String", "multiLanguage": true },
//                         { "name": "FileProperties", "type": "Json" } ],
//         "relations": [ { "name": "AssetToPublicLink", "role": "Parent" } ] },
//       { "name": "M.PublicLink",
//         "properties": [ { "name": "Resource", "type": "String" } ],
//         "relations": [ { "name": "AssetToPublicLink", "role": "Child" } ] } ],
//     "entities": [
//       { "id": 1, "identifier": "asset.photo", "definition": "M.Asset",
//         "properties": { "FileName": "photo.jpg", "Title": { "en": "Photo", "de-DE": "Foto" },
//                         "FileProperties": { "properties": { "width": "640", "height": "480" } } },
//         "relations": { "AssetToPublicLink": { "Parent": [ 2 ] } } },
//       { "id": 2, "identifier": "link.photo.thumbnail", "definition": "M.PublicLink",
//         "properties": { "Resource": "thumbnail" },
//         "relations": { "AssetToPublicLink": { "Child": [ 1 ] } },
//         "extension": { "public_link": "http://hub.local/api/public/content/1?v=thumbnail" } } ] }
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Stylelabs.M.Base.Querying;
using Stylelabs.M.Base.Querying.Filters;
using Stylelabs.M.Sdk.Contracts.Base;

namespace Stylelabs.M.Sdk.WebClient
{
    internal sealed class HubStore
    {
        private const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;

        /// <summary>One lock for every store file of the process: each call reads, and a save
        /// writes, inside it.</summary>
        private static readonly object FileLock = new object();

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Decimal,
            DefaultValueHandling = DefaultValueHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented
        };

        private readonly Uri _baseUri;
        private readonly string _path;

        internal HubStore(Uri baseUri)
        {
            _baseUri = baseUri;
            _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "hub", baseUri.Host + ".json");
        }

        /// <summary>Null for an id the store does not hold.</summary>
        internal IEntity Get(long id)
        {
            lock (FileLock)
            {
                var data = Read();
                var record = data.Entities.FirstOrDefault(e => e.Id == id);
                return record == null ? null : ToEntity(data, record);
            }
        }

        /// <summary>A new, unsaved entity of the definition.</summary>
        internal IEntity Create(string definitionName)
        {
            lock (FileLock)
            {
                var definition = FindDefinition(Read(), definitionName)
                    ?? throw new ArgumentException($"The hub has no entity definition '{definitionName}'.", nameof(definitionName));
                var values = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
                var relations = definition.Relations.Select(r => (IRelation)Relation.Create(r.Name, r.Role, new long[0])).ToList();
                return new Entity(definition, null, null, values, relations, new JObject());
            }
        }

        /// <summary>
        /// Stores the entity (a new one gets the id max + 1 and, if it has none, an identifier),
        /// brings the other ends of its relations in line and returns its id.
        /// </summary>
        internal long Save(Entity entity)
        {
            lock (FileLock)
            {
                var data = Read();
                var id = entity.Id ?? (data.Entities.Count == 0 ? 1 : data.Entities.Max(e => e.Id) + 1);
                var old = data.Entities.FirstOrDefault(e => e.Id == id);
                data.Entities.Remove(old);

                var record = new EntityData
                {
                    Id = id,
                    Identifier = entity.Identifier ?? Guid.NewGuid().ToString("N"),
                    Definition = entity.DefinitionName,
                    Properties = new JObject(entity.Values.Select(v => new JProperty(v.Key, v.Value))),
                    Relations = new Dictionary<string, Dictionary<string, List<long>>>(StringComparer.OrdinalIgnoreCase),
                    Extension = entity.Extension
                };
                foreach (var relation in entity.Relations.Cast<Relation>())
                {
                    var ids = relation.GetIds();
                    var before = old == null ? new List<long>() : RelatedIds(data, old, relation.Name, relation.Role);
                    var opposite = relation.Role == RelationRole.Child ? RelationRole.Parent : RelationRole.Child;
                    foreach (var other in data.Entities)
                    {
                        var otherIds = Ids(other, relation.Name, opposite);
                        if (ids.Contains(other.Id) && !otherIds.Contains(id))
                        {
                            SetIds(other, relation.Name, opposite, otherIds.Concat(new[] { id }));
                        }
                        else if (!ids.Contains(other.Id) && before.Contains(other.Id))
                        {
                            SetIds(other, relation.Name, opposite, otherIds.Where(i => i != id));
                        }
                    }

                    SetIds(record, relation.Name, relation.Role, ids);
                }

                if (string.Equals(record.Definition, "M.PublicLink", IgnoreCase))
                {
                    AddPublicLink(record);
                }

                data.Entities.Add(record);
                Write(data);
                entity.Id = id;
                entity.Identifier = record.Identifier;
                return id;
            }
        }

        /// <summary>The ids of the entities the filter matches, in id order.</summary>
        internal IList<long> QueryIds(Query query)
        {
            lock (FileLock)
            {
                var data = Read();
                return data.Entities.Where(e => Matches(data, e, query?.Filter)).Select(e => e.Id).OrderBy(id => id).ToList();
            }
        }

        private static bool Matches(HubData data, EntityData entity, QueryFilter filter)
        {
            switch (filter)
            {
                case null:
                    return true;
                case CompositeQueryFilter composite:
                    return (composite.Children ?? new QueryFilter[0]).All(child => Matches(data, entity, child));
                case DefinitionQueryFilter definition:
                    return string.Equals(entity.Definition, definition.Name, IgnoreCase);
                case RelationQueryFilter relation:
                    return RelatedIds(data, entity, relation.Relation, RelationRole.Child).Contains(relation.ParentId);
                case PropertyQueryFilter property:
                    var text = property.Value == null ? null : Convert.ToString(property.Value, CultureInfo.InvariantCulture);
                    return PropertyTexts(data, entity, property.Property).Contains(text);
                default:
                    throw new NotSupportedException($"The hub stand-in cannot query with a {filter.GetType().Name}.");
            }
        }

        /// <summary>The value of a property as invariant text; every culture's for a multi-language one.</summary>
        private static IEnumerable<string> PropertyTexts(HubData data, EntityData entity, string name)
        {
            var token = entity.Properties.GetValue(name, IgnoreCase);
            var multiLanguage = FindDefinition(data, entity.Definition)?.FindProperty(name)?.IsMultiLanguage == true;
            var values = multiLanguage && token is JObject cultures ? cultures.Properties().Select(p => p.Value) : new[] { token };
            return values.Select(v => v == null || v.Type == JTokenType.Null ? null
                : v is JValue value ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : v.ToString(Formatting.None));
        }

        /// <summary>
        /// The ids on one side of an entity's relation: those it lists itself, then (in id order)
        /// those of the entities that list it on the other side.
        /// </summary>
        private static List<long> RelatedIds(HubData data, EntityData entity, string name, RelationRole role)
        {
            var ids = new List<long>(Ids(entity, name, role));
            var opposite = role == RelationRole.Child ? RelationRole.Parent : RelationRole.Child;
            var listing = data.Entities
                .Where(o => o != entity && Ids(o, name, opposite).Contains(entity.Id))
                .Select(o => o.Id)
                .OrderBy(i => i)
                .ToList();
            ids.AddRange(listing.Where(i => !ids.Contains(i)));
            return ids;
        }

        private static IList<long> Ids(EntityData entity, string name, RelationRole role) =>
            entity.Relations.TryGetValue(name ?? string.Empty, out var sides) && sides.TryGetValue(role.ToString(), out var ids) && ids != null
                ? ids
                : new List<long>();

        private static void SetIds(EntityData entity, string name, RelationRole role, IEnumerable<long> ids)
        {
            if (!entity.Relations.TryGetValue(name, out var sides))
            {
                entity.Relations[name] = sides = new Dictionary<string, List<long>>(StringComparer.OrdinalIgnoreCase);
            }

            sides[role.ToString()] = ids.ToList();
        }

        /// <summary>A public link names its asset (the AssetToPublicLink parent) and rendition (Resource).</summary>
        private void AddPublicLink(EntityData link)
        {
            var assetIds = Ids(link, "AssetToPublicLink", RelationRole.Child);
            if (assetIds.Count > 0)
            {
                var rendition = (string)link.Properties.GetValue("Resource", IgnoreCase) ?? string.Empty;
                var baseUrl = _baseUri.AbsoluteUri.TrimEnd('/');
                link.Extension["public_link"] = $"{baseUrl}/api/public/content/{assetIds[0]}?v={Uri.EscapeDataString(rendition)}";
            }
        }

        private static IEntity ToEntity(HubData data, EntityData record)
        {
            var definition = FindDefinition(data, record.Definition)
                ?? throw new InvalidOperationException($"The hub entity {record.Id} names the unknown definition '{record.Definition}'.");
            var values = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in record.Properties.Properties())
            {
                values[definition.FindProperty(property.Name)?.Name ?? property.Name] = property.Value;
            }

            var relations = definition.Relations
                .Select(r => (IRelation)Relation.Create(r.Name, r.Role, RelatedIds(data, record, r.Name, r.Role)))
                .ToList();
            return new Entity(definition, record.Id, record.Identifier, values, relations, record.Extension);
        }

        private static EntityDefinition FindDefinition(HubData data, string name)
        {
            var definition = data.Definitions.FirstOrDefault(d => string.Equals(d.Name, name, IgnoreCase));
            return definition == null ? null : new EntityDefinition(
                definition.Name,
                definition.Properties.Select(p => PropertyDefinition.Create(p.Name, p.Type, p.MultiLanguage)).ToList(),
                definition.Relations.Select(r => (r.Name, (RelationRole)Enum.Parse(typeof(RelationRole), r.Role, true))).ToList());
        }

        /// <summary>A missing file is an empty hub.</summary>
        private HubData Read()
        {
            var data = File.Exists(_path) ? JsonConvert.DeserializeObject<HubData>(File.ReadAllText(_path), Settings) : null;
            data = data ?? new HubData();
            data.Definitions = data.Definitions ?? new List<DefinitionData>();
            data.Entities = data.Entities ?? new List<EntityData>();
            foreach (var definition in data.Definitions)
            {
                definition.Properties = definition.Properties ?? new List<PropertyData>();
                definition.Relations = definition.Relations ?? new List<RelationData>();
            }

            foreach (var entity in data.Entities)
            {
                entity.Properties = entity.Properties ?? new JObject();
                entity.Extension = entity.Extension ?? new JObject();
                entity.Relations = (entity.Relations ?? new Dictionary<string, Dictionary<string, List<long>>>()).ToDictionary(
                    r => r.Key,
                    r => new Dictionary<string, List<long>>(r.Value ?? new Dictionary<string, List<long>>(), StringComparer.OrdinalIgnoreCase),
                    StringComparer.OrdinalIgnoreCase);
            }

            return data;
        }

        private void Write(HubData data)
        {
            data.Entities = data.Entities.OrderBy(e => e.Id).ToList();
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(data, Settings));
        }

        private sealed class HubData
        {
            public List<DefinitionData> Definitions { get; set; }

            public List<EntityData> Entities { get; set; }
        }

        private sealed class DefinitionData
        {
            public string Name { get; set; }

            public List<PropertyData> Properties { get; set; }

            public List<RelationData> Relations { get; set; }
        }

        private sealed class PropertyData
        {
            public string Name { get; set; }

            public string Type { get; set; }

            public bool MultiLanguage { get; set; }
        }

        private sealed class RelationData
        {
            public string Name { get; set; }

            public string Role { get; set; }
        }

        private sealed class EntityData
        {
            public long Id { get; set; }

            public string Identifier { get; set; }

            public string Definition { get; set; }

            public JObject Properties { get; set; }

            public Dictionary<string, Dictionary<string, List<long>>> Relations { get; set; }

            public JObject Extension { get; set; }
        }
    }
}
