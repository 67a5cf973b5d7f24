/*
 * Compares two parameter collections and merges the result, and adds extension checks on a
 * parameter's attribute flags and on whether a value may be written. GetDifferences pairs
 * parameters by axis, index and sub-index into ParameterDifference records. AdaptDifferences turns
 * such records back into one parameter list. CanSetValue builds on IsReadOnly and IsValueLegal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 一些关于参数集的使用工具
    /// </summary>
    public static class ParameterUtil
    {
        /// <summary>
        /// 将参数集内不同的参数正确对齐
        /// </summary>
        /// <param name="parameters1">参数集1</param>
        /// <param name="parameters2">参数集2</param>
        /// <param name="reserveAll">是否保留所有参数的变化情况</param>
        /// <returns>逐个对齐的不同参数集</returns>
        public static ParameterDifference[] GetDifferences(IEnumerable<IParameter> parameters1, IEnumerable<IParameter> parameters2, Boolean reserveAll = false)
        {
            // Null inputs are treated as empty, so every parameter on the other side shows up
            // unmatched.
            parameters1 = parameters1 ?? Enumerable.Empty<IParameter>();
            parameters2 = parameters2 ?? Enumerable.Empty<IParameter>();

            // A full outer join built from two left joins: left keeps every parameter of set 1
            // with its match or null, and right keeps every parameter of set 2. A matched pair
            // appears in both, and Union drops the second copy because the tuples hold the same
            // two references. A key that occurs twice in one set pairs each occurrence with each
            // match.
            var left = from p1 in parameters1
                       join p2 in parameters2 on (p1.Axis, p1.Index, p1.SubIndex) equals (p2.Axis, p2.Index, p2.SubIndex) into g
                       from a in g.DefaultIfEmpty()
                       select (p1, a);
            var right = from p2 in parameters2
                        join p1 in parameters1 on (p2.Axis, p2.Index, p2.SubIndex) equals (p1.Axis, p1.Index, p1.SubIndex) into g
                        from a in g.DefaultIfEmpty()
                        select (a, p2);
            var diff = from p in left.Union(right)
                       select new ParameterDifference(p.Item1, p.Item2);

            // Pairs whose DiffType is None are dropped unless reserveAll is true. The rest are
            // sorted by ParameterDifference's own ordering.
            var result = from p in diff where reserveAll || p.DiffType != ParameterDifferenceType.None orderby p select p;
            return result.ToArray();
        }

        /// <summary>
        /// 将参数差异集检查适配，去除匹配失败的项，然后将最新的那个参数返回
        /// </summary>
        /// <param name="differences">参数差异集</param>
        public static IParameter[] AdaptDifferences(IEnumerable<ParameterDifference> differences)
        {
            var parameters = new List<IParameter>();
            foreach (var difference in differences)
            {
                // Starting from Parameter1 keeps its address and index fields. When Parameter1 is
                // null, Parameter2 is cloned, and the block below copies its own values back onto
                // the clone.
                var newParameter = (difference.Parameter1 ?? difference.Parameter2).Clone();
                if (difference.Parameter2 != null)
                {
                    // Descriptive fields, limits, type, and default and EEPROM values come from
                    // Parameter2. InitialValue and RAMValue stay those of the cloned source.
                    newParameter.Name = difference.Parameter2.Name;
                    newParameter.Unit = difference.Parameter2.Unit;
                    newParameter.Attribute = difference.Parameter2.Attribute;
                    newParameter.DataType = difference.Parameter2.DataType;
                    newParameter.DataLength = difference.Parameter2.DataLength;
                    newParameter.MinValue = difference.Parameter2.MinValue;
                    newParameter.MaxValue = difference.Parameter2.MaxValue;
                    newParameter.DEFValue = difference.Parameter2.DEFValue;
                    newParameter.EEPValue = difference.Parameter2.EEPValue;
                }
                parameters.Add(newParameter);
            }
            return parameters.ToArray();
        }

        /// <summary>
        /// 判断某参数是否具有某特性
        /// </summary>
        public static Boolean IsShared(this IParameter parameter)
        {
            return HasAttribute(parameter, ParameterAttribute.Shared);
        }

        /// <summary>
        /// 判断某参数是否具有某特性
        /// </summary>
        public static Boolean IsRebootEffect(this IParameter parameter)
        {
            return HasAttribute(parameter, ParameterAttribute.RebootEffect);
        }

        /// <summary>
        /// 判断某参数是否具有某特性
        /// </summary>
        public static Boolean IsResearch(this IParameter parameter)
        {
            return HasAttribute(parameter, ParameterAttribute.Research);
        }

        /// <summary>
        /// 判断某参数是否具有某特性
        /// </summary>
        public static Boolean IsInvisible(this IParameter parameter)
        {
            return HasAttribute(parameter, ParameterAttribute.Invisible);
        }

        /// <summary>
        /// 判断某参数是否具有某特性
        /// </summary>
        public static Boolean IsUseless(this IParameter parameter)
        {
            return HasAttribute(parameter, ParameterAttribute.Useless);
        }

        /// <summary>
        /// 判断某参数是否具有某特性
        /// </summary>
        public static Boolean IsReadOnly(this IParameter parameter)
        {
            return HasAttribute(parameter, ParameterAttribute.Readonly);
        }

        /// <summary>
        /// 判断某参数是否具有某特性
        /// </summary>
        public static Boolean IsUnsaveable(this IParameter parameter)
        {
            return HasAttribute(parameter, ParameterAttribute.Unsaveable);
        }

        private static Boolean HasAttribute(this IParameter parameter, ParameterAttribute attribute)
        {
            // The UInt16 attribute is read as flags. HasFlag is true only when every bit of the
            // requested flag is set.
            return ((ParameterAttribute)parameter.Attribute).HasFlag(attribute);
        }

        /// <summary>
        /// 判断某参数能否赋某个值
        /// </summary>
        public static Boolean CanSetValue(this IParameter parameter, Object value)
        {
            // Values are compared by their ToString text, so an EEPValue of 5 and a value "5"
            // count as equal.
            var eepValue = parameter.EEPValue != null ? parameter.EEPValue.ToString() : String.Empty;
            var newValue = value != null ? value.ToString() : String.Empty;
            // A read-only parameter always fails. Otherwise, writing the value it already holds
            // passes even when it lies outside the limits, and any other value must pass
            // IsValueLegal.
            return !IsReadOnly(parameter) && (eepValue == newValue || IsValueLegal(parameter, value));
        }

        /// <summary>
        /// 判断某参数值是否越了传动最大最小值的界限
        /// </summary>
        public static Boolean IsValueLegal(this IParameter parameter, Object value)
        {
            // Only integer data types are range-checked; for any other type, every value passes.
            if (!parameter.DataType.IsInteger())
                return true;

            // With MinValue "-10" and MaxValue "100", "150" fails, "abc" fails and "42" passes. A
            // limit that is null or does not parse as Int64 is not enforced.
            if (value == null || !Int64.TryParse(value.ToString(), out Int64 intValue))
                return false;
            if (parameter.MinValue != null && Int64.TryParse(parameter.MinValue.ToString(), out Int64 intMin) && intValue < intMin)
                return false;
            if (parameter.MaxValue != null && Int64.TryParse(parameter.MaxValue.ToString(), out Int64 intMax) && intValue > intMax)
                return false;
            return true;
        }
    }
}
