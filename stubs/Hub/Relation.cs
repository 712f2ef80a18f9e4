// Part of the hub stand-in: one side of a relation of an entity, with its related ids.
using System.Collections.Generic;
using Stylelabs.M.Sdk.Contracts.Base;

namespace Stylelabs.M.Sdk.WebClient
{
    internal class Relation : IRelation
    {
        private List<long> _ids;

        protected Relation(string name, RelationRole role, IEnumerable<long> ids)
        {
            Name = name;
            Role = role;
            _ids = new List<long>(ids);
        }

        internal string Name { get; }

        internal RelationRole Role { get; }

        /// <summary>The child side exposes its first parent; the parent side is a plain relation.</summary>
        internal static Relation Create(string name, RelationRole role, IEnumerable<long> ids) =>
            role == RelationRole.Child ? new ChildRelation(name, ids) : new Relation(name, role, ids);

        public IList<long> GetIds() => new List<long>(_ids);

        public void SetIds(IEnumerable<long> ids) => _ids = new List<long>(ids);

        private sealed class ChildRelation : Relation, IChildToOneParentRelation
        {
            internal ChildRelation(string name, IEnumerable<long> ids) : base(name, RelationRole.Child, ids)
            {
            }

            public long? Parent => _ids.Count > 0 ? _ids[0] : (long?)null;
        }
    }
}
