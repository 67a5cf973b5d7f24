/*
 * Decides which configured model pattern applies to a drive's model string. Each pattern is
 * trimmed, split on '*', and turned into an anchored, case-insensitive regex whose literal parts
 * are escaped, so '*' is the only special character. Among the patterns that match, the one with
 * the most non-'*' characters wins, and a tie goes to the earlier entry.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// BoardTest 后置导参配置中的 ModelPattern 校验与命中择优。
    /// 通配规则：
    /// 1. '*' 代表任意字符序列；
    /// 2. 大小写不敏感；
    /// 3. 字符串首尾空白忽略；
    /// 4. 未出现通配符时，要求模型号与规则文本完全一致。
    /// </summary>
    internal static class BoardTestModelPatternMatcher
    {
        /// <summary>
        /// Counts every character except '*', including spaces inside the pattern. For example,
        /// "IM-2*A" scores 5 and "*" scores 0, so a catch-all only wins when nothing more specific
        /// matches.
        /// </summary>
        public static int GetSpecificityScore(string modelPattern)
        {
            if (string.IsNullOrEmpty(modelPattern))
                return 0;

            int score = 0;
            foreach (char ch in modelPattern)
            {
                if (ch == '*')
                    continue;

                score++;
            }

            return score;
        }

        public static bool IsMatch(string modelPattern, string modelAscii)
        {
            // Blank input on either side never matches, even against a lone '*'.
            if (string.IsNullOrWhiteSpace(modelPattern) || string.IsNullOrWhiteSpace(modelAscii))
                return false;

            string pattern = modelPattern.Trim();
            string target = modelAscii.Trim();
            Regex regex = BuildPatternRegex(pattern);
            return regex.IsMatch(target);
        }

        public static bool TryResolveBestMatch(
            string modelAscii,
            BoardTestPostFactoryResetEntry[] entries,
            out BoardTestPostFactoryResetEntry bestEntry,
            out int bestEntryIndex)
        {
            bestEntry = null;
            bestEntryIndex = -1;

            if (entries == null || entries.Length == 0 || string.IsNullOrWhiteSpace(modelAscii))
                return false;

            int bestScore = -1;
            for (int i = 0; i < entries.Length; i++)
            {
                BoardTestPostFactoryResetEntry entry = entries[i];
                if (entry == null || string.IsNullOrWhiteSpace(entry.ModelPattern))
                    continue;

                string pattern = entry.ModelPattern.Trim();
                if (!IsMatch(pattern, modelAscii))
                    continue;

                int score = GetSpecificityScore(pattern);
                // Strict '>' keeps the first entry on a tie. For example, for "IM-200A" the
                // entries "IM-*" (score 3) then "IM-2*A" (score 5) select the second, at index 1.
                if (score > bestScore)
                {
                    bestScore = score;
                    bestEntry = entry;
                    bestEntryIndex = i;
                }
            }

            return bestEntry != null;
        }

        private static Regex BuildPatternRegex(string modelPattern)
        {
            // Leading, trailing or consecutive '*' yield empty segments, so "AB*C" becomes
            // "^AB.*C$" and "*AB" becomes "^.*AB$".
            string[] segments = modelPattern.Split(new[] { '*' }, StringSplitOptions.None);
            StringBuilder sb = new StringBuilder("^");

            for (int i = 0; i < segments.Length; i++)
            {
                if (i > 0)
                    sb.Append(".*");

                sb.Append(Regex.Escape(segments[i]));
            }

            sb.Append("$");
            return new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }
}
