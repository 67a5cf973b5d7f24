using System;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 同一地址（轴、索引、子索引）上两组参数的比较；缺少的一侧为null
    /// </summary>
    public class ParameterDifference : IComparable<ParameterDifference>
    {
        public IParameter Parameter1 { get; }

        public IParameter Parameter2 { get; }

        /// <summary>
        /// Values are compared by their text, so 1 and 1L count as equal.
        /// </summary>
        public ParameterDifferenceType DiffType =>
            Parameter1 == null ? ParameterDifferenceType.Added
            : Parameter2 == null ? ParameterDifferenceType.Removed
            : string.Equals(Parameter1.EEPValue?.ToString(), Parameter2.EEPValue?.ToString(), StringComparison.Ordinal) ? ParameterDifferenceType.None
            : ParameterDifferenceType.Modified;

        public ParameterDifference(IParameter parameter1, IParameter parameter2)
        {
            Parameter1 = parameter1;
            Parameter2 = parameter2;
        }

        /// <summary>
        /// Orders by axis, index, then sub-index.
        /// </summary>
        public int CompareTo(ParameterDifference other)
        {
            var a = Parameter1 ?? Parameter2;
            var b = other.Parameter1 ?? other.Parameter2;
            return (a.Axis, a.Index, a.SubIndex).CompareTo((b.Axis, b.Index, b.SubIndex));
        }
    }
}
