/*
 * Converts enum values to an int or to display text.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace PrileVan.Core.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// 枚举转整数（null 为 0）
        /// </summary>
        public static int ToInt(this Enum value)
        {
            // Throws OverflowException when the underlying value does not fit in an int, as with a
            // large long-based enum.
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// 取枚举的 Description，没有则取名称
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            string name = value.ToString();
            // A combined flags value such as "A, B" matches no field, so the name string itself is
            // returned.
            return value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }
    }
}
