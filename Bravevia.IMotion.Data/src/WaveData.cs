using System;
using System.Collections.Generic;
using System.Linq;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 一次读取的波形数据：每个采集通道的字数（16 位字，每个样本两字）与原始值
    /// </summary>
    public class WaveData
    {
        public int[] Counts { get; set; } = new int[0];

        public int[][] Values { get; set; } = new int[0][];

        /// <summary>
        /// Splits each channel's raw values into its logical items: an item takes Length bits
        /// from bit Position, sign-extended when Signed. Channel n pairs with items[n].
        /// </summary>
        public Dictionary<WaveItem, long[]> GetProcessedValues((WaveAddress address, WaveItem[] items)[] items)
        {
            var result = new Dictionary<WaveItem, long[]>();
            for (int n = 0; n < items.Length && n < Values.Length; n++)
            {
                var raw = Values[n].Take(n < Counts.Length ? Counts[n] / 2 : Values[n].Length).ToArray();
                foreach (var item in items[n].items)
                {
                    int length = item.Length > 0 ? Math.Min(item.Length, 32) : 32;
                    result[item] = raw.Select(v =>
                    {
                        long value = ((uint)v >> item.Position) & (length == 32 ? 0xFFFFFFFFL : (1L << length) - 1);
                        return item.Signed && (value >> (length - 1) & 1) != 0 ? value - (1L << length) : value;
                    }).ToArray();
                }
            }
            return result;
        }
    }
}
