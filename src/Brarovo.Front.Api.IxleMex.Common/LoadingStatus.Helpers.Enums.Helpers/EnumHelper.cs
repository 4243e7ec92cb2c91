/*
 * Finds an enum value's field by its name and returns its first attribute of type T. Returns null
 * when the value matches no named field or has no such attribute.
 */
using System;
using System.Linq;

namespace LoadingStatus.Helpers.Enums.Helpers
{
    public static class EnumHelper
    {
        /// <summary>Атрибут типа T у значения перечисления.</summary>
        public static T GetAttributeOfType<T>(Enum value) where T : Attribute
        {
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            return member?.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
    }
}
