// Part of the hub stand-in: an entity definition as the store file declares it.
using System;
using System.Collections.Generic;
using System.Linq;
using Stylelabs.M.Sdk.Contracts.Base;

namespace Stylelabs.M.Sdk.WebClient
{
    internal sealed class EntityDefinition : IEntityDefinition
    {
        internal EntityDefinition(string name, IList<PropertyDefinition> properties,
            IList<(string Name, RelationRole Role)> relations)
        {
            Name = name;
            Properties = properties;
            Relations = relations;
        }

        public string Name { get; }

        internal IList<PropertyDefinition> Properties { get; }

        /// <summary>The relation sides the definition is on; a self relation may have both.</summary>
        internal IList<(string Name, RelationRole Role)> Relations { get; }

        public IPropertyDefinition GetPropertyDefinition(string name) => FindProperty(name);

        internal PropertyDefinition FindProperty(string name) =>
            Properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
