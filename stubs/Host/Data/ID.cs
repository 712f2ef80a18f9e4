// Host stand-in: the CMS host's item id, version and template id values.
using System;

namespace Sitecore.Data
{
    public class ID
    {
        public static readonly ID Null = new ID(Guid.Empty);

        public ID(Guid guid)
        {
            Guid = guid;
        }

        public ID(string id) : this(Guid.Parse(id))
        {
        }

        public Guid Guid { get; }

        public static ID NewID => new ID(Guid.NewGuid());

        public static ID Parse(string id) => new ID(id);

        public static bool TryParse(string value, out ID id)
        {
            id = Guid.TryParse(value, out var guid) ? new ID(guid) : Null;
            // An all-zero guid parses but gives false here, because the result is compared with
            // Null; Sitecore's TryParse returns true for it.
            return id != Null;
        }

        public override string ToString() => Guid.ToString("B").ToUpperInvariant();

        public override bool Equals(object obj) => obj is ID other && other.Guid == Guid;

        public override int GetHashCode() => Guid.GetHashCode();

        public static bool operator ==(ID a, ID b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));

        public static bool operator !=(ID a, ID b) => !(a == b);
    }

    public class TemplateID
    {
        public TemplateID(ID id)
        {
            ID = id;
        }

        public ID ID { get; }
    }

    public class Version
    {
        public static readonly Version Latest = new Version(0);

        public Version(int number)
        {
            Number = number;
        }

        public int Number { get; }

        public static Version Parse(string value) => int.TryParse(value, out var number) ? new Version(number) : Latest;

        public override string ToString() => Number.ToString();
    }
}
