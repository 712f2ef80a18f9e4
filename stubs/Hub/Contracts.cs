// Part of the hub stand-in: the contracts of entities, their definitions, properties and
// relations, and of query results.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Stylelabs.M.Sdk.Contracts.Base
{
    /// <summary>
    /// The side of a relation an entity is on: on the parent side it lists its children, on the
    /// child side its parents.
    /// </summary>
    public enum RelationRole
    {
        Parent,
        Child
    }

    public interface IEntity
    {
        /// <summary>Null until the entity is first saved.</summary>
        long? Id { get; }

        string Identifier { get; }

        string DefinitionName { get; }

        /// <summary>Every relation side the entity's definition holds.</summary>
        IList<IRelation> Relations { get; }

        Task<IEntityDefinition> GetEntityDefinitionAsync();

        /// <summary>Null when the definition has no such property.</summary>
        IProperty GetProperty(string name);

        /// <summary>A multi-language property is read in the current UI culture.</summary>
        object GetPropertyValue(string name);

        object GetPropertyValue(string name, CultureInfo culture);

        /// <summary>A multi-language property is written in the current UI culture.</summary>
        void SetPropertyValue(string name, object value);

        /// <summary>The side the definition is on (the child side if it holds both), or null.</summary>
        IRelation GetRelation(string name);

        IRelation GetRelation(string name, RelationRole role);

        T GetRelation<T>(string name) where T : class, IRelation;

        /// <summary>The entity's extension data, never null.</summary>
        JObject GetExtensionData();
    }

    public interface IEntityDefinition
    {
        string Name { get; }

        /// <summary>Null when the definition has no such property.</summary>
        IPropertyDefinition GetPropertyDefinition(string name);
    }

    public interface IPropertyDefinition
    {
        string Name { get; }

        bool IsMultiLanguage { get; }

        /// <summary>The CLR type of the values, e.g. string, bool, DateTimeOffset, JToken.</summary>
        Type DataType { get; }
    }

    /// <summary>A property of an entity, described by its definition.</summary>
    public interface IProperty
    {
        string Name { get; }

        bool IsMultiLanguage { get; }

        Type DataType { get; }
    }

    public interface IRelation
    {
        /// <summary>A copy of the related ids: parents on the child side, children on the parent side.</summary>
        IList<long> GetIds();

        /// <summary>Replaces the related ids; saving the entity updates the other ends.</summary>
        void SetIds(IEnumerable<long> ids);
    }

    /// <summary>The child side of a relation.</summary>
    public interface IChildToOneParentRelation : IRelation
    {
        /// <summary>The first parent id, null when there is none.</summary>
        long? Parent { get; }
    }
}

namespace Stylelabs.M.Sdk.Contracts.Querying
{
    public interface IIdQueryResult
    {
        /// <summary>The ids of the matching entities, in id order.</summary>
        IList<long> Items { get; }
    }

    internal sealed class IdQueryResult : IIdQueryResult
    {
        internal IdQueryResult(IList<long> items)
        {
            Items = items;
        }

        public IList<long> Items { get; }
    }
}
