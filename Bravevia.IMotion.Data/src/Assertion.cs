using System;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 对一个参数当前值的比较断言，例如 Pr0.01==1
    /// </summary>
    public class Assertion<T> : IAssertion where T : IParameter
    {
        /// <summary>
        /// 取参数（每次调用都重新查找）
        /// </summary>
        public Func<T> Parameter { get; }

        /// <summary>
        /// 比较符：==、!=、&gt;、&gt;=、&lt;、&lt;=
        /// </summary>
        public string Operator { get; }

        /// <summary>
        /// 比较值
        /// </summary>
        public long Value { get; }

        public Assertion(Func<T> parameter, string op, long value)
        {
            Parameter = parameter;
            Operator = op;
            Value = value;
        }

        /// <summary>
        /// A missing parameter, or one whose value is not an integer, fails the assertion.
        /// </summary>
        public bool Validate()
        {
            var parameter = Parameter();
            if (parameter == null || !long.TryParse(parameter.EEPValue?.ToString(), out var value))
            {
                return false;
            }
            switch (Operator)
            {
                case "==": return value == Value;
                case "!=": return value != Value;
                case ">": return value > Value;
                case ">=": return value >= Value;
                case "<": return value < Value;
                case "<=": return value <= Value;
                default: return false;
            }
        }
    }
}
