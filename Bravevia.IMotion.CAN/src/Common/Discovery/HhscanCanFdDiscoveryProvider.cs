/*
 * Discovers CAN FD channels from a USB scan layout by reading each device's identity and grouping
 * devices that share a serial number. Each resulting channel is then probed for ReadVersion
 * responders. DiscoverChannels keeps only completely scanned indices and opens each once at
 * 1000000 baud through TryReadIdentityAfterOpen. It passes the resulting serial and hardware-type
 * maps to BuildRowsForFdIndices. Probing runs only after all rows exist, and each attempt opens a
 * fresh analyzer by GlobalDevIndex and closes it in a finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Bravevia.IMotion.CAN.Common.Device;
using Bravevia.IMotion.CAN.Common.Discovery;

namespace Bravevia.IMotion.CAN.Common.Discovery
{
    /// <summary>
    /// 四川禾华盛设备通道发现实现；菜单展示 <see cref="VendorMenuCaption"/>。
    /// 每个物理单元按 <see cref="ExpectedChannelsPerPhysicalUnit"/> 个通道展开，
    /// 设备由 <see cref="HHSCANFDAnalyzer"/> 打开。
    /// </summary>
    public sealed class HhscanCanFdDiscoveryProvider : ICanFdChannelDiscoveryProvider
    {
        private const string VendorMenuCaption = "四川禾华盛";
        private const int ExpectedChannelsPerPhysicalUnit = 2;

        public IReadOnlyList<DiscoveredCanFdChannelRow> DiscoverChannels(
            IReadOnlyList<uint> arbitrationAndDataBaudCandidates,
            int listenMsPerBaud = 260,
            int settleMsBetweenOpens = 35,
            CanTrafficRecorder trafficRecorder = null)
        {
            if (arbitrationAndDataBaudCandidates == null || arbitrationAndDataBaudCandidates.Count == 0)
                return new List<DiscoveredCanFdChannelRow>();

            // A failed layout read, a device count outside 1 to 64, or missing completion flags
            // each return an empty list before any device is opened.
            if (!HHSCANFDAnalyzer.TryGetUsbScanLayout(out int numberOfDevices,
                    out _, out bool[] deviceHasCompleteScan, out _))
                return new List<DiscoveredCanFdChannelRow>();

            if (numberOfDevices <= 0 || numberOfDevices > 64
                || deviceHasCompleteScan == null)
                return new List<DiscoveredCanFdChannelRow>();

            // Only indices whose scan completed are kept; for example, flags {true, false, true}
            // give indices 0 and 2.
            var fdIndices = new List<int>(numberOfDevices);
            for (int i = 0; i < numberOfDevices; i++)
            {
                if (deviceHasCompleteScan[i]) fdIndices.Add(i);
            }
            if (fdIndices.Count == 0)
                return new List<DiscoveredCanFdChannelRow>();

            var serialOfIndex = new Dictionary<int, string>();
            var hwTypeOfIndex = new Dictionary<int, string>();
            foreach (int idx in fdIndices)
            {
                // 短暂打开一次以读取设备身份（序列号与硬件型号）。
                TryReadIdentityAfterOpen((byte)idx, 1000000u,
                    trafficRecorder, out string serial, out string hwType);
                // A failed identity open is not fatal. The index still yields rows, with an empty
                // serial and hardware type, which later puts it in its own anonymous group.
                serialOfIndex[idx] = serial ?? string.Empty;
                hwTypeOfIndex[idx] = hwType ?? string.Empty;
                Thread.Sleep(settleMsBetweenOpens);
            }

            var rows = BuildRowsForFdIndices(fdIndices, serialOfIndex, hwTypeOfIndex);
            // Sorted once and reused for every row. The lowest baud is tried first, and the first
            // successful probe ends that row's search.
            uint[] baudSorted = arbitrationAndDataBaudCandidates.OrderBy(b => b).ToArray();

            // 全部 row 枚举完成后，逐 row 探测 ReadVersion 响应者
            foreach (var row in rows)
            {
                foreach (uint baud in baudSorted)
                {
                    if (!TryProbeBroadcastReadVersion(row.GlobalDevIndex, baud, listenMsPerBaud,
                            trafficRecorder, out List<byte> responderNodes))
                    {
                        Thread.Sleep(settleMsBetweenOpens);
                        continue;
                    }

                    row.AddResponders(baud, responderNodes);
                    Thread.Sleep(settleMsBetweenOpens);
                    break; // 该 row 已得出响应桶
                }
            }

            return rows;
        }

        /// <summary>
        /// Opens at one baud for both phases only to read SerialNumber and HardwareType, then
        /// detaches the recorder and closes. When the open fails it returns false and both outputs
        /// stay null.
        /// </summary>
        private static bool TryReadIdentityAfterOpen(byte devIndex, uint arbitrationAndDataBaud,
            CanTrafficRecorder trafficRecorder, out string serial, out string hwType)
        {
            serial = null;
            hwType = null;
            var analyzer = new HHSCANFDAnalyzer
            {
                Index = devIndex,
                SuppressTransmitErrorDialog = true,
                Timeout = 400,
                TrafficRecorder = trafficRecorder,
            };
            if (!analyzer.Open(arbitrationAndDataBaud, arbitrationAndDataBaud))
                return false;

            try
            {
                serial = analyzer.SerialNumber;
                hwType = analyzer.HardwareType;
                return true;
            }
            finally
            {
                analyzer.TrafficRecorder = null;
                analyzer.Close();
            }
        }

        /// <summary>
        /// 按序列号将设备索引分组，每组展开为原生通道后生成 UI 行。仅一组时标签不带组序号，
        /// 多组时标签带组序号；CH 序号为组内 1..N。
        /// </summary>
        private static List<DiscoveredCanFdChannelRow> BuildRowsForFdIndices(
            List<int> fdIndices,
            Dictionary<int, string> serialOfIndex,
            Dictionary<int, string> hwTypeOfIndex)
        {
            // groups keeps first-seen order, while bySerialKey finds a group by its trimmed
            // serial, compared ordinally. A blank serial gets a key unique to its index, so such
            // devices are never merged. For example, indices 0, 1 and 2 with serials "S1", " S1 "
            // and "" form groups [0, 1] and [2].
            var groups = new List<List<int>>();
            var bySerialKey = new Dictionary<string, List<int>>(StringComparer.Ordinal);
            foreach (int fdIndex in fdIndices)
            {
                string ser = serialOfIndex.TryGetValue(fdIndex, out string found) ? found : string.Empty;
                string key = string.IsNullOrWhiteSpace(ser)
                    ? string.Format(CultureInfo.InvariantCulture, "__anon_{0}", fdIndex)
                    : ser.Trim();
                if (!bySerialKey.TryGetValue(key, out List<int> bucket))
                {
                    bucket = new List<int>();
                    bySerialKey[key] = bucket;
                    groups.Add(bucket);
                }
                bucket.Add(fdIndex);
            }

            var rows = new List<DiscoveredCanFdChannelRow>();
            int ordinal = 1;
            int totalGroups = groups.Count;
            foreach (List<int> groupUsb in groups)
            {
                // Each group's indices are expanded with two channels expected per physical unit,
                // and every expanded entry becomes one row.
                IReadOnlyList<int> nativeChannels = CanFdDualChannelLayout.ExpandDevIndices(
                    groupUsb, ExpectedChannelsPerPhysicalUnit);
                // The serial comes from the group's first index. The label comes from the first
                // index that has a non-blank hardware type.
                string ser = serialOfIndex.TryGetValue(groupUsb[0], out string found) ? found : string.Empty;
                string idLabel = ResolveHardwareTypeLabel(groupUsb, hwTypeOfIndex);

                for (int slot = 0; slot < nativeChannels.Count; slot++)
                {
                    int nativeDevIndex = nativeChannels[slot];
                    int chDisplayOneBased = slot + 1;
                    string display;
                    // A single group gives labels without a group number; with several groups, the
                    // group ordinal follows the vendor name.
                    if (totalGroups == 1)
                    {
                        display = string.Format(CultureInfo.InvariantCulture,
                            "四川禾华盛·{0}·CH{1}", idLabel, chDisplayOneBased);
                    }
                    else
                    {
                        display = string.Format(CultureInfo.InvariantCulture,
                            "四川禾华盛{0}·{1}·CH{2}", ordinal, idLabel, chDisplayOneBased);
                    }
                    // InstanceOrdinal is the one-based group number shared by the group's
                    // channels. GlobalDevIndex is the expanded native index, which is all the
                    // factory needs.
                    rows.Add(new DiscoveredCanFdChannelRow
                    {
                        ChannelDisplayLabel = display,
                        VendorSupportMenuCaption = VendorMenuCaption,
                        CreateAnalyzer = (byte idx) => new HHSCANFDAnalyzer { Index = idx },
                        InstanceOrdinal = ordinal,
                        ChannelIndexInInstance = slot,
                        GlobalDevIndex = (byte)nativeDevIndex,
                        AnalyzerSerial = ser ?? string.Empty,
                    });
                }
                ordinal++;
            }

            return rows;
        }

        /// <summary>
        /// Scans the group's indices in order and returns the first trimmed non-blank hardware
        /// type. Returns "CANFD" when the list is null or no type is known.
        /// </summary>
        private static string ResolveHardwareTypeLabel(List<int> devIndicesInGroup, Dictionary<int, string> hwTypeOfIndex)
        {
            if (devIndicesInGroup == null)
                return "CANFD";

            for (int i = 0; i < devIndicesInGroup.Count; i++)
            {
                int devIndex = devIndicesInGroup[i];
                if (hwTypeOfIndex != null
                    && hwTypeOfIndex.TryGetValue(devIndex, out string hwTypeText)
                    && !string.IsNullOrWhiteSpace(hwTypeText))
                {
                    return hwTypeText.Trim();
                }
            }
            return "CANFD";
        }

        /// <summary>
        /// Follows the same open, probe and close sequence as the identity read, with a 300 ms
        /// timeout. False means the open failed or the shared probe failed, and the caller then
        /// tries the next baud.
        /// </summary>
        private static bool TryProbeBroadcastReadVersion(byte devIndex, uint arbitrationAndDataBaud, int listenMs, CanTrafficRecorder trafficRecorder, out List<byte> responderNodes)
        {
            responderNodes = new List<byte>();
            var analyzer = new HHSCANFDAnalyzer
            {
                Index = devIndex,
                SuppressTransmitErrorDialog = true,
                Timeout = 300,
                TrafficRecorder = trafficRecorder,
            };
            if (!analyzer.Open(arbitrationAndDataBaud, arbitrationAndDataBaud))
                return false;

            try
            {
                return NodeBroadcastReadVersionProbe.TryCollectRespondersOnOpenedAnalyzer(analyzer, listenMs, out responderNodes);
            }
            finally
            {
                analyzer.TrafficRecorder = null;
                analyzer.Close();
            }
        }
    }
}
