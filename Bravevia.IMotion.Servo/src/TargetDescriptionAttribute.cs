/*
 * Declares the attribute that names a target and lists the driver functions it depends on;
 * AppService reads it to build its type table. Also provides a helper that walks a property, field
 * and indexer path on an object by reflection.
 */
using System;

namespace Bravevia.IMotion.Servo
{
    public class TargetDescriptionAttribute : Attribute
    {
        /// <summary>
        /// 目标的名称
        /// </summary>
        public string TargetName { get; private set; }
        /// <summary>
        /// 依赖驱动器功能的名称
        /// </summary>
        public string[] FunctionNames { get; private set; }

        public TargetDescriptionAttribute(string targetName, params string[] functionNames)
        {
            // A target name is required, because it becomes the key in AppService's type table.
            if (string.IsNullOrEmpty(targetName))
            {
                throw new ArgumentException($"“{nameof(targetName)}”不能为 null 或空。", nameof(targetName));
            }
            TargetName = targetName;
            FunctionNames = functionNames;
        }
    }

    /// <summary>
    /// 配置助手类
    /// </summary>
    public static class ConfigHelper
    {
        public static object GetObject(object obj, string path, int axis)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            // The path is split on dots and brackets. For example, "Axes[axis].Name" gives Axes,
            // axis and Name, so the value is read from the Axes member, then from the current axis
            // index, then from Name.
            string[] attrs = path.Split(new char[3] { '.', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var attr in attrs)
            {
                // An "axis" segment in any letter case is replaced by the axis argument. Numeric
                // segments index directly, and any other segment is read as a member name.
                if (string.Equals(attr, "axis", StringComparison.OrdinalIgnoreCase))
                {
                    obj = GetObjectCore(obj, axis);
                }
                else
                {
                    if (int.TryParse(attr, out int a))
                    {
                        obj = GetObjectCore(obj, a);
                    }
                    else
                    {
                        obj = GetObjectCore(obj, attr);
                    }
                }
            }
            return obj;
        }
        private static object GetObjectCore(object target, string attr)
        {
            if (target != null)
            {
                // A public instance property is tried first, then a field with the same name. A
                // null target or an unknown member yields null, and the remaining segments then
                // keep returning null.
                var prop = target.GetType().GetProperty(attr, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (prop != null)
                {
                    return prop.GetValue(target, null);
                }
                var field = target.GetType().GetField(attr, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null)
                {
                    return field.GetValue(target);
                }
            }
            return null;
        }
        private static object GetObjectCore(object target, int index)
        {
            try
            {
                // Uses the runtime indexer, so it works with arrays, lists and dictionaries with
                // int keys. A null target, a missing indexer or an out-of-range index yields null.
                return ((dynamic)target)[index];
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
