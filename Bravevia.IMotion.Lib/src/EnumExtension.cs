/*
 * Extension helpers for enums: a localized description lookup, flag tests against a list of flags,
 * and a typed list of all values of an enum type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     枚举拓展
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        ///     获取枚举的描述
        /// </summary>
        /// <param name="enum"></param>
        /// <returns></returns>
        public static string GetDescription(this Enum @enum)
        {
            // ToString gives the member name for a defined value. A combined flags value or an
            // undefined number gives text that matches no field, so GetField returns null and that
            // text is returned.
            FieldInfo fieldInfo = @enum.GetType().GetField(@enum.ToString());
            if (fieldInfo != null && fieldInfo.IsDefined(typeof(DescriptionAttribute), true))
            {
                DescriptionAttribute attribute = (DescriptionAttribute) fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true)[0];
                // The attribute text is passed through Lang.GetText before it is returned.
                return Lang.GetText(attribute.Description);
            }

            return @enum.ToString();
        }

        /// <summary>
        ///     检测目标枚举是否包含指定的任意标志
        /// </summary>
        /// <param name="enum">当前枚举目标实例</param>
        /// <param name="flags">目标枚举标志</param>
        /// <returns>是否包含指定的任意标志</returns>
        public static bool HasAnyFlag(this Enum @enum, params Enum[] flags)
        {
            // A zero-valued flag always counts as present, and HasFlag throws when a flag belongs
            // to a different enum type. An empty flags array gives false here but true in
            // HasAllFlags.
            return flags.Any(p => @enum.HasFlag(p));
        }

        /// <summary>
        ///     检测目标枚举是否包含指定的所有标志
        /// </summary>
        /// <param name="enum">当前枚举目标实例</param>
        /// <param name="flags">目标枚举标志</param>
        /// <returns>是否包含指定的所有标志</returns>
        public static bool HasAllFlags(this Enum @enum, params Enum[] flags)
        {
            return flags.All(p => @enum.HasFlag(p));
        }

        /// <summary>
        ///     检测目标枚举是否是其中某一个任意的标志
        /// </summary>
        /// <param name="enum">当前枚举目标实例</param>
        /// <param name="flags">目标枚举标志</param>
        /// <returns>检测目标枚举是否是其中某一个任意的标志</returns>
        public static bool IsAnyFlag(this Enum @enum, params Enum[] flags)
        {
            // Equals requires the same enum type and value, so a member of another enum with the
            // same number does not match.
            return flags.Any(p => Equals(@enum, p));
        }

        /// <summary>
        ///     获取枚举列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static IEnumerable<T> GetEnumList<T>() where T : Enum
        {
            // GetValues orders values by unsigned magnitude, not by declaration order.
            return Enum.GetValues(typeof(T)).OfType<T>();
        }
    }
}
