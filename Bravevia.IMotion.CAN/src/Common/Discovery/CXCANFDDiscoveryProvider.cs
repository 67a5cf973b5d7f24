/*
 * Finds CAN FD channels on USB slots 0 to 7 of a native-library device family, then probes each
 * channel for nodes that answer a broadcast ReadVersion. For each slot, TryDetectDeviceOnUsb opens
 * the candidate device types in table order, reads device information through
 * TryReadDeviceInformation and closes the handle again. Each reported CAN channel becomes one row.
 * Only after every row exists does a second pass open each channel through
 * TryProbeBroadcastReadVersion, trying the bauds in ascending order. The handle from detection is
 * closed before any probe opens the channel again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Bravevia.IMotion.CAN.Common.Device;
using Bravevia.IMotion.CAN.Common.Device.CXCAN;
using Bravevia.IMotion.CAN.Common.Discovery;

namespace Bravevia.IMotion.CAN.Common.Discovery
{
    /// <summary>
    /// 珠海创芯（ControlCANFD）通道发现实现；菜单文案见 <see cref="CXCANFDDiscoveryProvider.VendorMenuCaption"/>。
    ///
    /// 发现语义：枚举 USB 物理设备（UsbIndex 0..7），对每个 UsbIndex 遍历设备类型候选
    /// （USBCANFD-200U → USBCANFD-100U → USBCANFD-MINI），第一个 ZCAN_OpenDevice 成功即为
    /// 该 USB 上的设备类型；随后用 ZCAN_GetDeviceInf 取硬件型号与 CAN 通道数（读到的
    /// 通道数有几个就枚举几个 UI 行）。
    /// </summary>
    public sealed class CXCANFDDiscoveryProvider : ICanFdChannelDiscoveryProvider
    {
        private const string VendorMenuCaption = "珠海创芯（ControlCANFD）";

        /// <summary>
        /// ControlCANFD 的常见设备类型候选列表。命中即停，且固定顺序 200U → 100U → MINI。
        /// </summary>
        private static readonly (uint DeviceType, byte ChannelCount, string Label)[] DeviceTypeCandidates =
        {
            (41u, 2, "USBCANFD-200U"),
            (42u, 1, "USBCANFD-100U"),
            (43u, 1, "USBCANFD-MINI"),
        };

        /// <summary>
        /// Returns an empty list without touching hardware when there are no baud candidates. Rows
        /// are ordered by slot, then by channel, and empty slots are skipped. For example, devices
        /// on slots 0 and 3 reporting 2 and 1 channels give GlobalDevIndex 0, 1, 2 and
        /// InstanceOrdinal 1, 2, 3.
        /// </summary>
        public IReadOnlyList<DiscoveredCanFdChannelRow> DiscoverChannels(
            IReadOnlyList<uint> arbitrationAndDataBaudCandidates,
            int listenMsPerBaud = 260,
            int settleMsBetweenOpens = 35,
            CanTrafficRecorder trafficRecorder = null)
        {
            if (arbitrationAndDataBaudCandidates == null || arbitrationAndDataBaudCandidates.Count == 0)
                return new List<DiscoveredCanFdChannelRow>();

            var rows = new List<DiscoveredCanFdChannelRow>();
            // This is a running byte index across all slots, so counting stops before it could
            // wrap past 255.
            byte nextGlobalDevIndex = 0;
            bool logicalLimitReached = false;

            for (uint usbIndex = 0; usbIndex < 8u; usbIndex++)
            {
                if (!TryDetectDeviceOnUsb(usbIndex, out uint deviceType, out byte channelCount,
                                          out string hardwareType, out string serialNumber))
                    continue;

                string displayLabel = ResolveDisplayLabel(deviceType, hardwareType);

                for (byte canIdx = 0; canIdx < channelCount; canIdx++)
                {
                    // At most 255 rows (indices 0 to 254) are produced. Reaching the cap ends the
                    // channel loop and, through logicalLimitReached, the slot loop as well.
                    if (nextGlobalDevIndex == 255) // 255 软上限
                    {
                        logicalLimitReached = true;
                        break;
                    }
                    byte globalDevIndex = nextGlobalDevIndex++;

                    // A for-loop variable is one variable shared by all iterations, so the
                    // CreateAnalyzer lambda must capture these per-iteration copies. Capturing
                    // canIdx directly would give every row its final value.
                    uint typeCopy = deviceType;
                    byte usbBCopy = (byte)usbIndex;
                    byte chCopy = canIdx;

                    // With a device serial the suffix is one-based, as in "SN CH1". Without one,
                    // the fallback uses the zero-based slot and channel, as in "label USB0 CH0".
                    string serial = string.IsNullOrEmpty(serialNumber)
                        ? string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0} USB{1} CH{2}", displayLabel, usbIndex, canIdx)
                        : serialNumber + string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            " CH{0}", canIdx + 1);

                    // InstanceOrdinal：本次发现结果中的枚举顺序（1..N），每行各不相同。
                    int instanceOrdinal = rows.Count + 1;

                    rows.Add(new DiscoveredCanFdChannelRow
                    {
                        ChannelDisplayLabel = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "珠海创芯·{0}·CH{1}", displayLabel, canIdx + 1),
                        VendorSupportMenuCaption = VendorMenuCaption,
                        CreateAnalyzer = (byte idx) => new CXCANFDAnalyzer
                        {
                            Index = idx,
                            DeviceTypeId = typeCopy,
                            UsbDeviceIndex = usbBCopy,
                            CanChannelIndex = chCopy,
                        },
                        InstanceOrdinal = instanceOrdinal,
                        ChannelIndexInInstance = canIdx + 1,
                        GlobalDevIndex = globalDevIndex,
                        AnalyzerSerial = serial,
                    });
                }

                if (logicalLimitReached)
                    break;
            }

            // 行累积完成后，在已有行之上逐行探测 ReadVersion 响应者。
            foreach (var row in rows)
            {
                // Lowest baud first. The first successful probe records its responders and ends
                // this row's search. If every probe fails, the row is still returned, with no
                // responders.
                foreach (uint baud in arbitrationAndDataBaudCandidates.OrderBy(b => b))
                {
                    if (!TryProbeBroadcastReadVersion(row, baud, listenMsPerBaud, trafficRecorder,
                            out List<byte> responderNodes))
                    {
                        Thread.Sleep(settleMsBetweenOpens);
                        continue;
                    }

                    row.AddResponders(baud, responderNodes);
                    Thread.Sleep(settleMsBetweenOpens);
                    break;
                }
            }

            return rows;
        }

        /// <summary>
        /// Stops at the first candidate type that yields a handle, and takes that type and its
        /// table channel count. Success depends only on the open: if the information read fails,
        /// the table count is kept and the strings stay null. The finally closes the handle and
        /// pauses 30 ms even on the success path.
        /// </summary>
        private static bool TryDetectDeviceOnUsb(uint usbIndex, out uint deviceType, out byte channelCount,
                                                 out string hardwareType, out string serialNumber)
        {
            deviceType = 0;
            channelCount = 0;
            hardwareType = null;
            serialNumber = null;

            foreach (var candidate in DeviceTypeCandidates)
            {
                uint candType = candidate.DeviceType;
                byte candCh = candidate.ChannelCount;

                IntPtr dev = ControlCanFdNative.ZCAN_OpenDevice(candType, usbIndex, 0);
                if (dev == IntPtr.Zero)
                    continue;

                try
                {
                    deviceType = candType;
                    channelCount = candCh;

                    if (TryReadDeviceInformation(dev, out var info))
                    {
                        hardwareType = SafeAscii(info.str_hw_Type);
                        serialNumber = SafeAscii(info.str_Serial_Num);
                        if (info.can_Num > 0)
                            channelCount = info.can_Num;
                    }
                    return true;
                }
                finally
                {
                    ControlCanFdNative.ZCAN_CloseDevice(dev);
                    Thread.Sleep(30);
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the struct into an unmanaged buffer, lets the native call fill it and reads it
        /// back. Any return code other than 1 leaves info at default. The buffer is freed on every
        /// path.
        /// </summary>
        private static bool TryReadDeviceInformation(IntPtr deviceHandle,
                                                     out ControlCanFdNative.ZCAN_DEVICE_INFO info)
        {
            info = default;
            int size = Marshal.SizeOf(typeof(ControlCanFdNative.ZCAN_DEVICE_INFO));
            IntPtr buf = Marshal.AllocHGlobal(size);
            try
            {
                var init = new ControlCanFdNative.ZCAN_DEVICE_INFO
                {
                    str_Serial_Num = new byte[20],
                    str_hw_Type = new byte[40],
                    reserved = new ushort[4],
                };
                Marshal.StructureToPtr(init, buf, false);
                if (ControlCanFdNative.ZCAN_GetDeviceInf(deviceHandle, buf) != 1u)
                    return false;
                info = (ControlCanFdNative.ZCAN_DEVICE_INFO)Marshal.PtrToStructure(
                    buf, typeof(ControlCanFdNative.ZCAN_DEVICE_INFO));
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
            }
        }

        /// <summary>
        /// The order of preference is the trimmed non-blank hardware type, then the table label for
        /// deviceType, then "USBCANFD" for an unknown type.
        /// </summary>
        private static string ResolveDisplayLabel(uint deviceType, string hardwareType)
        {
            if (!string.IsNullOrWhiteSpace(hardwareType))
                return hardwareType.Trim();

            foreach (var candidate in DeviceTypeCandidates)
            {
                if (candidate.DeviceType == deviceType)
                    return candidate.Label;
            }
            return "USBCANFD";
        }

        /// <summary>
        /// Strips NUL and whitespace from both ends, so "AB\0\0" becomes "AB". A null or empty
        /// array gives an empty string.
        /// </summary>
        private static string SafeAscii(byte[] raw)
        {
            if (raw == null || raw.Length == 0) return string.Empty;
            return System.Text.Encoding.ASCII.GetString(raw).Trim('\0', ' ', '\t', '\r', '\n');
        }

        /// <summary>
        /// Builds the analyzer through the row's own factory, so it uses the type, slot and channel
        /// captured during discovery. Returns false if the factory yields another analyzer type or
        /// the open fails; the same baud is used for both phases. After a successful open the
        /// shared probe decides the result, and the finally detaches the recorder and closes the
        /// analyzer.
        /// </summary>
        private static bool TryProbeBroadcastReadVersion(
            DiscoveredCanFdChannelRow row,
            uint arbitrationAndDataBaud,
            int listenMs,
            CanTrafficRecorder trafficRecorder,
            out List<byte> responderNodes)
        {
            responderNodes = new List<byte>();
            ICANFDAnalyzer instance = row.CreateAnalyzer(row.GlobalDevIndex);
            if (!(instance is CXCANFDAnalyzer analyzer))
                return false;

            analyzer.SuppressTransmitErrorDialog = true;
            analyzer.Timeout = 300;
            analyzer.TrafficRecorder = trafficRecorder;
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
