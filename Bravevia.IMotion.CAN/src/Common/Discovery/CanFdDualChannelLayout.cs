/*
 * Turns the device indices found for one adapter group into a list at least as long as the
 * expected channel count, filling any gap by counting up from the lowest index.
 */
using System;
using System.Collections.Generic;

namespace Bravevia.IMotion.CAN.Common.Discovery
{
    internal static class CanFdDualChannelLayout
    {
        /// <summary>
        /// 按期望通道数展开设备下标：已有下标排序后保留，不足部分由最小下标依次递增补齐。
        /// </summary>
        public static IReadOnlyList<int> ExpandDevIndices(IReadOnlyList<int> devIndicesInGroup, int expectedChannelCount)
        {
            // Null or empty input, or an expected count of zero or less, yields an empty array.
            if (devIndicesInGroup == null || devIndicesInGroup.Count == 0 || expectedChannelCount <= 0)
            {
                return new int[0];
            }

            var sorted = new List<int>(devIndicesInGroup);
            sorted.Sort();
            // Never truncates: five indices with an expected count of two stay five.
            int n = Math.Max(sorted.Count, expectedChannelCount);
            var span = new List<int>(n);
            for (int k = 0; k < n; k++)
            {
                if (k < sorted.Count)
                {
                    span.Add(sorted[k]);
                }
                else
                {
                    // Each fill value is the smallest index plus its position, so sorted {3, 7}
                    // with a count of 4 gives {3, 7, 5, 6}; fill values can fall out of order or
                    // repeat existing ones.
                    span.Add(sorted[0] + k);
                }
            }

            return span;
        }
    }
}
