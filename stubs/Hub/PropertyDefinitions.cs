// Part of the hub stand-in: one property definition per hub data type, each turning the stored
// JSON into the typed value and back. Dates are stored as round-trip ("o") text.
using System;
using System.Globalization;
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

        protected static CultureInfo Invariant => CultureInfo.InvariantCulture;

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
        internal JToken ToToken(object value) => value == null ? JValue.CreateNull() : Write(value);

        protected abstract object Read(JToken token);

        protected abstract JToken Write(object value);
    }

    public sealed class StringPropertyDefinition : PropertyDefinition
    {
        internal StringPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }

        public override Type DataType => typeof(string);

        protected override object Read(JToken token) => (string)token;

        protected override JToken Write(object value) => new JValue(Convert.ToString(value, Invariant));
    }

    public sealed class BooleanPropertyDefinition : PropertyDefinition
    {
        internal BooleanPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }

        public override Type DataType => typeof(bool);

        protected override object Read(JToken token) => token.ToObject<bool?>();

        protected override JToken Write(object value) => new JValue(Convert.ToBoolean(value, Invariant));
    }

    public sealed class IntegerPropertyDefinition : PropertyDefinition
    {
        internal IntegerPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }

        public override Type DataType => typeof(int);

        protected override object Read(JToken token) => token.ToObject<int?>();

        protected override JToken Write(object value) => new JValue(Convert.ToInt32(value, Invariant));
    }

    public sealed class LongPropertyDefinition : PropertyDefinition
    {
        internal LongPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }

        public override Type DataType => typeof(long);

        protected override object Read(JToken token) => token.ToObject<long?>();

        protected override JToken Write(object value) => new JValue(Convert.ToInt64(value, Invariant));
    }

    public sealed class DecimalPropertyDefinition : PropertyDefinition
    {
        internal DecimalPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }

        public override Type DataType => typeof(decimal);

        protected override object Read(JToken token) => token.ToObject<decimal?>();

        protected override JToken Write(object value) => new JValue(Convert.ToDecimal(value, Invariant));
    }

    /// <summary>Text without an offset keeps its kind: "2020-01-02T10:00:00" is unspecified.</summary>
    public sealed class DateTimePropertyDefinition : PropertyDefinition
    {
        internal DateTimePropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }

        public override Type DataType => typeof(DateTime);

        protected override object Read(JToken token) => (DateTime?)Parse((string)token);

        protected override JToken Write(object value) =>
            new JValue((value is DateTime date ? date : Parse(Convert.ToString(value, Invariant))).ToString("o", Invariant));

        private static DateTime Parse(string text) => DateTime.Parse(text, Invariant, DateTimeStyles.RoundtripKind);
    }

    /// <summary>Text without an offset is taken as UTC.</summary>
    public sealed class DateTimeOffsetPropertyDefinition : PropertyDefinition
    {
        internal DateTimeOffsetPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }

        public override Type DataType => typeof(DateTimeOffset);

        protected override object Read(JToken token) => (DateTimeOffset?)Parse((string)token);

        protected override JToken Write(object value) =>
            new JValue((value is DateTimeOffset date ? date : Parse(Convert.ToString(value, Invariant))).ToString("o", Invariant));

        private static DateTimeOffset Parse(string text) => DateTimeOffset.Parse(text, Invariant, DateTimeStyles.AssumeUniversal);
    }

    /// <summary>Values are JTokens; a token handed in or out is a copy.</summary>
    public sealed class JsonPropertyDefinition : PropertyDefinition
    {
        internal JsonPropertyDefinition(string name, bool isMultiLanguage) : base(name, isMultiLanguage)
        {
        }

        public override Type DataType => typeof(JToken);

        protected override object Read(JToken token) => token.DeepClone();

        protected override JToken Write(object value) => value is JToken token ? token.DeepClone() : JToken.FromObject(value);
    }
}
