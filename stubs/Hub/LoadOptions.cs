// Part of the hub stand-in: how much of an entity, and in which form a member, is loaded.
namespace Stylelabs.M.Framework.Essentials.LoadConfigurations
{
    /// <summary>The stand-in reads the whole entity from its file whichever one is given.</summary>
    public sealed class EntityLoadConfiguration
    {
        private EntityLoadConfiguration()
        {
        }

        public static EntityLoadConfiguration Default { get; } = new EntityLoadConfiguration();

        public static EntityLoadConfiguration Full { get; } = new EntityLoadConfiguration();
    }
}

namespace Stylelabs.M.Framework.Essentials.LoadOptions
{
    public enum MemberLoadOption
    {
        /// <summary>The typed value, as GetPropertyValue gives it.</summary>
        Default,

        /// <summary>The stored JSON.</summary>
        Raw
    }
}
