// Part of the hub stand-in: a query and its filters. The store evaluates them (HubStore.Matches).
using System.Collections.Generic;
using Stylelabs.M.Base.Querying.Filters;

namespace Stylelabs.M.Base.Querying
{
    public class Query
    {
        /// <summary>Null matches every entity.</summary>
        public QueryFilter Filter { get; set; }
    }
}

namespace Stylelabs.M.Base.Querying.Filters
{
    public abstract class QueryFilter
    {
    }

    /// <summary>Matches the entities that every child filter matches.</summary>
    public class CompositeQueryFilter : QueryFilter
    {
        public IList<QueryFilter> Children { get; set; }
    }

    /// <summary>Matches the entities of the named definition.</summary>
    public class DefinitionQueryFilter : QueryFilter
    {
        public string Name { get; set; }
    }

    /// <summary>Matches the children of the entity <see cref="ParentId"/> in the relation.</summary>
    public class RelationQueryFilter : QueryFilter
    {
        public string Relation { get; set; }

        public long ParentId { get; set; }
    }

    /// <summary>
    /// Matches the entities whose property value, as invariant text, equals <see cref="Value"/>
    /// as invariant text (ordinal). A multi-language property matches on any culture's value.
    /// </summary>
    public class PropertyQueryFilter : QueryFilter
    {
        public string Property { get; set; }

        public object Value { get; set; }
    }
}
