/*
 * Records one CAN-FD channel found during discovery: its labels, its position, a factory for the
 * analyzer that opens it, and the node IDs that answered at each tried bit rate. AddResponders
 * fills the per-rate lists, and SortActivityScore totals them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravevia.IMotion.CAN.Common.Device;

namespace Bravevia.IMotion.CAN.Common.Discovery
{
    /// <summary>
    /// 一次探测得到的一个 CAN-FD 通道，及其在各码率下应答的节点。
    /// </summary>
    public sealed class DiscoveredCanFdChannelRow
    {
        /// <summary>通道显示名称。</summary>
        public string ChannelDisplayLabel { get; set; }

        /// <summary>
        /// Keyed by the bit rate shared by both phases; each list holds distinct node IDs in
        /// first-seen order.
        /// </summary>
        public Dictionary<uint, List<byte>> RespondersByArbitrationAndDataBaud { get; } = new Dictionary<uint, List<byte>>();

        /// <summary>菜单分栏标题。</summary>
        public string VendorSupportMenuCaption { get; set; }

        /// <summary>按设备下标创建该通道使用的 <see cref="ICANFDAnalyzer"/>。</summary>
        public Func<byte, ICANFDAnalyzer> CreateAnalyzer { get; set; }

        /// <summary>适配器实例序号。</summary>
        public int InstanceOrdinal { get; set; }

        /// <summary>实例内的通道序号。</summary>
        public int ChannelIndexInInstance { get; set; }

        /// <summary>打开通道时使用的设备下标。</summary>
        public byte GlobalDevIndex { get; set; }

        public string AnalyzerSerial { get; set; }

        /// <summary>记录某码率下应答的节点（去重）。</summary>
        public void AddResponders(uint arbitrationAndDataBaud, IEnumerable<byte> responderNodes)
        {
            List<byte> list;
            // The list for a rate is created on first use, so a call with no responders still
            // leaves an empty entry for that rate.
            if (!RespondersByArbitrationAndDataBaud.TryGetValue(arbitrationAndDataBaud, out list))
            {
                list = new List<byte>();
                RespondersByArbitrationAndDataBaud[arbitrationAndDataBaud] = list;
            }

            foreach (var v in responderNodes)
            {
                // A linear search keeps duplicates out; a list can never exceed 256 entries
                // because node IDs are bytes.
                if (!list.Contains(v))
                {
                    list.Add(v);
                }
            }
        }

        /// <summary>
        /// Counts responses across all rates, so one node answering at two rates adds 2.
        /// </summary>
        public int SortActivityScore => RespondersByArbitrationAndDataBaud.Values.Sum(l => l.Count);
    }
}
