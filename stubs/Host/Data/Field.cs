// Host stand-in: an item's fields, named by its template.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data.Items;

namespace Sitecore.Data.Fields
{
    public class FieldCollection
    {
        private readonly Item _item;

        internal FieldCollection(Item item)
        {
            _item = item;
        }

        /// <summary>
        /// A field by name or by id; null when the item's template has no such field.
        /// </summary>
        public Field this[string nameOrId]
        {
            get
            {
                if (ID.TryParse(nameOrId, out var id))
                {
                    return this[id];
                }

                var field = Template.AllFields(_item.TemplateID).FirstOrDefault(f => string.Equals(f.Name, nameOrId, StringComparison.OrdinalIgnoreCase));
                return field == null ? null : new Field(field, _item);
            }
        }

        public Field this[ID id]
        {
            get
            {
                var field = Template.AllFields(_item.TemplateID).FirstOrDefault(f => f.ID == id);
                return field == null ? null : new Field(field, _item);
            }
        }

        /// <summary>
        /// ReadAll does nothing here, while in Sitecore it loads every field of the item's template
        /// into the collection.
        /// </summary>
        public void ReadAll()
        {
        }
    }

    public class Field
    {
        private readonly TemplateField _definition;

        internal Field(TemplateField definition, Item item)
        {
            _definition = definition;
            Item = item;
        }

        public Item Item { get; }

        public ID ID => _definition.ID;

        public string Name => _definition.Name;

        /// <summary>
        /// DisplayName is the plain field name here; Sitecore gives the template field's display
        /// name when one is set.
        /// </summary>
        public string DisplayName => _definition.Name;

        public string Type => _definition.Type;

        public string TypeKey => (_definition.Type ?? string.Empty).ToLowerInvariant();

        public bool HasValue => Item.GetValue(ID) != null;

        public string Value
        {
            // A field with no value of its own reads as empty here; Sitecore falls back to the
            // template's standard value.
            get => Item.GetValue(ID) ?? string.Empty;
            set => Item.SetValue(ID, value);
        }
    }

    /// <summary>
    /// A field holding ids separated by '|'.
    /// </summary>
    public class MultilistField
    {
        private readonly Field _field;

        public MultilistField(Field field)
        {
            _field = field;
        }

        public ID[] TargetIDs => Ids.Select(ID.Parse).ToArray();

        private List<string> Ids => _field.Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();

        public void Add(string id)
        {
            var ids = Ids;
            if (!ids.Any(existing => ID.Parse(existing) == ID.Parse(id)))
            {
                ids.Add(ID.Parse(id).ToString());
                _field.Value = string.Join("|", ids);
            }
        }

        public void Remove(string id)
        {
            _field.Value = string.Join("|", Ids.Where(existing => ID.Parse(existing) != ID.Parse(id)));
        }

        public static implicit operator MultilistField(Field field) => field == null ? null : new MultilistField(field);
    }
}
