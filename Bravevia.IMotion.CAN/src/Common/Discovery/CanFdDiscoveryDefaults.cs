/*
 * Gives discovery code a fixed, ascending list of four bit rates from 1 to 5 Mbit/s; the array's
 * elements can still be reassigned.
 */
using System.Collections.Concurrent;

namespace Bravevia.IMotion.CAN.Common.Discovery
{
    public static class CanFdDiscoveryDefaults
    {
        /// <summary>
        /// 探测时依次尝试的码率候选（仲裁段与数据段取同一码率）。
        /// </summary>
        public static readonly uint[] ArbitrationAndDataBaudCandidates =
        {
            1_000_000,
            2_000_000,
            4_000_000,
            5_000_000
        };
    }
}
