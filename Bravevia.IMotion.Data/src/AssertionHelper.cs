using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 解析与验证条件表达式
    /// </summary>
    public static class AssertionHelper
    {
        /// <summary>
        /// One condition: Pr{index}.{subIndex}, a comparison and an integer, e.g. "Pr0.01 == 1".
        /// </summary>
        private static readonly Regex condition = new Regex(@"^\s*Pr?\s*(\d+)\s*\.\s*(\d+)\s*(==|!=|>=|<=|=|>|<)\s*(-?(?:0x[0-9a-fA-F]+|\d+))\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Parses conditions joined by "&amp;&amp;" (or ";"); every one must hold. Parameters are
        /// found through parameter(index, subIndex) each time an assertion is validated. An empty
        /// expression gives no assertions; a condition that cannot be read throws FormatException.
        /// </summary>
        public static IAssertion[] Parse<T>(this string expression, Func<int, int, T> parameter) where T : IParameter
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return new IAssertion[0];
            }
            return expression.Split(new[] { "&&", ";" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p =>
                {
                    var match = condition.Match(p);
                    if (!match.Success)
                    {
                        throw new FormatException($"条件表达式错误：{p}");
                    }
                    int index = int.Parse(match.Groups[1].Value);
                    int subIndex = int.Parse(match.Groups[2].Value);
                    var op = match.Groups[3].Value == "=" ? "==" : match.Groups[3].Value;
                    var text = match.Groups[4].Value;
                    bool negative = text.StartsWith("-");
                    text = text.TrimStart('-');
                    long value = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToInt64(text.Substring(2), 16) : long.Parse(text);
                    return (IAssertion)new Assertion<T>(() => parameter(index, subIndex), op, negative ? -value : value);
                }).ToArray();
        }

        /// <summary>
        /// True when every assertion holds; no assertions (or null) means true.
        /// </summary>
        public static bool Validate(IAssertion[] assertions)
        {
            return assertions == null || assertions.All(p => p.Validate());
        }
    }
}
