/*
 * Turns raw wave samples into amperes by dividing by 32768, so a raw 16384 becomes 0.5. Values are
 * rounded away from zero with a precision of 4.
 */
using System.Globalization;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// 驱动器测试 / 整机测试波形界面展示值换算（raw/32768 -&gt; A）。
    /// </summary>
    internal static class DriveTestWaveCurrentPresentation
    {
        internal const double RawToADivisor = 32768.0;
        internal const int SignificantDigits = 4;

        /// <summary>原始采样值 -&gt; 电流（A）的展示用数值。</summary>
        internal static double RawSampleToCurrentA(double rawSample)
        {
            return MathHelper.RoundAwayFromZero(rawSample / RawToADivisor, SignificantDigits);
        }

        /// <summary>电流（A） -&gt; 展示用字符串。</summary>
        internal static string FormatCurrentA(double currentA)
        {
            // Rounds again so values not produced by RawSampleToCurrentA show the same precision.
            // Invariant culture keeps '.' as the decimal separator in every locale.
            return MathHelper.RoundAwayFromZero(currentA, SignificantDigits).ToString("G", CultureInfo.InvariantCulture);
        }
    }
}
