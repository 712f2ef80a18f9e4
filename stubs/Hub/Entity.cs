// Part of the hub stand-in: an entity loaded from (or made for) the hub store. It holds a copy of
// the stored data; saving it through the client writes the copy back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stylelabs.M.Sdk.Contracts.Base;

namespace Stylelabs.M.Sdk.WebClient
{
    /// <summary>
    /// Keeps property values as JSON tokens under the definition's property name; reads and writes
    /// look the name up in the definition, and writing a name it lacks throws ArgumentException. A
    /// multi-language value is an object keyed by culture name, and the calls without a culture use
    /// the current UI culture. GetRelation without a role tries the child side first.
    /// </summary>
    internal sealed class Entity : IEntity
    {
        private readonly EntityDefinition _definition;

        internal Entity(EntityDefinition definition, long? id, string identifier, Dictionary<string, JToken> values,
            IList<IRelation> relations, JObject extension)
        {
            _definition = definition;
            Id = id;
            Identifier = identifier;
            Values = values;
            Relations = relations;
            Extension = extension;
        }

        public long? Id { get; internal set; }

        public string Identifier { get; internal set; }

        public string DefinitionName => _definition.Name;

        public IList<IRelation> Relations { get; }

        /// <summary>The stored token of each property by name (case-insensitive); a multi-language
        /// property holds an object with a value per culture name.</summary>
        internal Dictionary<string, JToken> Values { get; }

        internal JObject Extension { get; }

        public Task<IEntityDefinition> GetEntityDefinitionAsync() => Task.FromResult<IEntityDefinition>(_definition);

        public IProperty GetProperty(string name)
        {
            var definition = _definition.FindProperty(name);
            return definition == null ? null : new Property(definition);
        }

        public object GetPropertyValue(string name) => GetPropertyValue(name, CultureInfo.CurrentUICulture);

        /// <summary>Null when the definition has no such property or the culture has no value.</summary>
        public object GetPropertyValue(string name, CultureInfo culture)
        {
            var definition = _definition.FindProperty(name);
            if (definition == null)
            {
                return null;
            }

            Values.TryGetValue(definition.Name, out var token);
            if (definition.IsMultiLanguage)
            {
                token = (token as JObject)?.GetValue(culture.Name, StringComparison.OrdinalIgnoreCase);
            }

            return definition.ToValue(token);
        }

        public void SetPropertyValue(string name, object value)
        {
            var definition = _definition.FindProperty(name)
                ?? throw new ArgumentException($"The definition '{DefinitionName}' has no property '{name}'.", nameof(name));
            var token = definition.ToToken(value);
            if (definition.IsMultiLanguage)
            {
                Values.TryGetValue(definition.Name, out var stored);
                var cultures = stored as JObject ?? new JObject();
                cultures[CultureInfo.CurrentUICulture.Name] = token;
                token = cultures;
            }

            Values[definition.Name] = token;
        }

        public IRelation GetRelation(string name) => GetRelation(name, RelationRole.Child) ?? GetRelation(name, RelationRole.Parent);

        public IRelation GetRelation(string name, RelationRole role) =>
            Relations.Cast<Relation>()
                .FirstOrDefault(r => r.Role == role && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        public T GetRelation<T>(string name) where T : class, IRelation => GetRelation(name) as T;

        public JObject GetExtensionData() => Extension;

        /// <summary>The stored token of a property, declared or not; null when absent.</summary>
        internal JToken GetRawValue(string name)
        {
            Values.TryGetValue(name, out var token);
            return token == null || token.Type == JTokenType.Null ? null : token.DeepClone();
        }

        private sealed class Property : IProperty
        {
            private readonly IPropertyDefinition _definition;

            internal Property(IPropertyDefinition definition)
            {
                _definition = definition;
            }

            public string Name => _definition.Name;

            public bool IsMultiLanguage => _definition.IsMultiLanguage;

            public Type DataType => _definition.DataType;
        }
    }
}
