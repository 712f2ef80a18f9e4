// Part of the hub stand-in: loading one property of an entity in a chosen form.
using System;
using System.Threading.Tasks;
using Stylelabs.M.Framework.Essentials.LoadOptions;
using Stylelabs.M.Sdk.Contracts.Base;

namespace Stylelabs.M.Sdk.WebClient.Extensions
{
    public static class EntityExtensions
    {
        /// <summary>
        /// Raw gives a copy of the stored JSON (a JToken for T object, else converted to T; a
        /// multi-language property gives its object of cultures); Default gives the typed value.
        /// A missing or null value gives default(T).
        /// </summary>
        public static Task<T> GetPropertyValueAsync<T>(this IEntity entity, string name, MemberLoadOption loadOption)
        {
            if (loadOption != MemberLoadOption.Raw)
            {
                var value = entity.GetPropertyValue(name);
                return Task.FromResult(value == null ? default(T) : (T)value);
            }

            var hubEntity = entity as Entity
                ?? throw new ArgumentException("Only entities of the hub stand-in load raw values.", nameof(entity));
            var token = hubEntity.GetRawValue(name);
            return Task.FromResult(token == null ? default(T)
                : typeof(T) == typeof(object) ? (T)(object)token
                : token.ToObject<T>());
        }
    }
}
