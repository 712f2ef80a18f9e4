// Part of the hub stand-in: one property definition per hub data type, each turning the stored
// JSON into the typed value and back.
using System;
using Newtonsoft.Json.Linq;

namespace Stylelabs.M.Sdk.Contracts.Base
{
    public abstract class PropertyDefinition : IPropertyDefinition
    {
        internal PropertyDefinition(string name, bool isMultiLanguage)
        {
            Name = name;
            IsMultiLanguage = isMultiLanguage;
        }

        public string Name { get; }

        public bool IsMultiLanguage { get; }

        public abstract Type DataType { get; }

        /// <summary>The type names are those of the store file, matched case-insensitively.</summary>
        internal static PropertyDefinition Create(string name, string type, bool isMultiLanguage)
        {
            switch ((type ?? string.Empty).ToLowerInvariant())
            {
                case "string": return new StringPropertyDefinition(name, isMultiLanguage);
                case "boolean": return new BooleanPropertyDefinition(name, isMultiLanguage);
                case "integer": return new IntegerPropertyDefinition(name, isMultiLanguage);
                case "long": return new LongPropertyDefinition(name, isMultiLanguage);
                case "decimal": return new DecimalPropertyDefinition(name, isMultiLanguage);
                case "datetime": return new DateTimePropertyDefinition(name, isMultiLanguage);
                case "datetimeoffset": return new DateTimeOffsetPropertyDefinition(name, isMultiLanguage);
                case "json": return new JsonPropertyDefinition(name, isMultiLanguage);
                default: throw new NotSupportedException($"The property '{name}' has the unknown type '{type}'.");
            }
        }

        /// <summary>The typed value of a stored token; null for a missing or null token.</summary>
        internal object ToValue(JToken token) => token == null || token.Type == JTokenType.Null ? null : Read(token);

        /// <summary>The token to store for a value.</summary>
        internal JToken ToToken(object value) => value == null ? JValue.CreateNull() : JToken.FromObject(value);

        protected abstract object Read(JToken token);
    }

    /// <summary>
    /// A definition whose values are read from the stored JSON as T.
    /// </summary>
    public abstract class PropertyDefinition<T> : PropertyDefinition
    {
        internal PropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }

        public override Type DataType => typeof(T);

        protected override object Read(JToken token) => token.ToObject<T>();
    }

    public sealed class StringPropertyDefinition : PropertyDefinition<string>
    {
        internal StringPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }
    }

    public sealed class BooleanPropertyDefinition : PropertyDefinition<bool>
    {
        internal BooleanPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }
    }

    public sealed class IntegerPropertyDefinition : PropertyDefinition<int>
    {
        internal IntegerPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }
    }

    public sealed class LongPropertyDefinition : PropertyDefinition<long>
    {
        internal LongPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }
    }

    public sealed class DecimalPropertyDefinition : PropertyDefinition<decimal>
    {
        internal DecimalPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }
    }

    public sealed class DateTimePropertyDefinition : PropertyDefinition<DateTime>
    {
        internal DateTimePropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }
    }

    public sealed class DateTimeOffsetPropertyDefinition : PropertyDefinition<DateTimeOffset>
    {
        internal DateTimeOffsetPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }
    }

    public sealed class JsonPropertyDefinition : PropertyDefinition<JToken>
    {
        internal JsonPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }

        /// <summary>A token handed out is a copy.</summary>
        protected override object Read(JToken token) => token.DeepClone();
    }
}
