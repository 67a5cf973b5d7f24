/*
 * Rounds to the given decimal places with midpoints away from zero, so 2.5 gives 3 and -2.5 gives
 * -3. NaN and infinities are returned unchanged.
 */
using System;

namespace Bravevia.IMotion.Lib
{
    /// <summary>数值辅助。</summary>
    internal static class MathHelper
    {
        /// <summary>按小数位数四舍五入（远离零）。</summary>
        public static double RoundAwayFromZero(double value, int digits)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value;
            }
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }
    }
}
