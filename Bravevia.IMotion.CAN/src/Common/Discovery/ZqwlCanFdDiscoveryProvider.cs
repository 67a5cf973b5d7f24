/*
 * Discovers a single CAN FD channel at device index 0. The device is opened once at 1000000 baud
 * to read its serial number, and if that open fails no row is returned. A successful read yields
 * one fixed row, which is then probed at the candidate bauds, lowest first, until a broadcast
 * ReadVersion probe succeeds. Every open uses a new analyzer that is closed in a finally, with a
 * settle pause between opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Bravevia.IMotion.CAN.Common.Device;
using Bravevia.IMotion.CAN.Common.Discovery;

namespace Bravevia.IMotion.CAN.Common.Discovery
{
    /// <summary>
    /// 深圳智嵌物联 UCANFD-USB 通道发现实现。<see cref="DiscoverChannels"/> 先打开设备读取序列号，
    /// 无法打开时返回空列表；成功则返回单行，并按候选波特率探测 ReadVersion 响应者。
    /// </summary>
    public sealed class ZqwlCanFdDiscoveryProvider : ICanFdChannelDiscoveryProvider
    {
        private const string VendorMenuCaption = "深圳智嵌物联（ZQWL-UCANFD-100K）";

        public IReadOnlyList<DiscoveredCanFdChannelRow> DiscoverChannels(
            IReadOnlyList<uint> arbitrationAndDataBaudCandidates,
            int listenMsPerBaud = 260,
            int settleMsBetweenOpens = 35,
            CanTrafficRecorder trafficRecorder = null)
        {
            if (arbitrationAndDataBaudCandidates == null || arbitrationAndDataBaudCandidates.Count == 0)
                return new List<DiscoveredCanFdChannelRow>();

            // Only index 0 is checked, so at most one row is ever produced.
            if (!TryReadSerialAfterOpen(0, 1000000u, trafficRecorder, out string serial))
                return new List<DiscoveredCanFdChannelRow>();

            Thread.Sleep(settleMsBetweenOpens);

            var row = new DiscoveredCanFdChannelRow
            {
                ChannelDisplayLabel = "深圳智嵌物联·通道1",
                VendorSupportMenuCaption = VendorMenuCaption,
                CreateAnalyzer = (byte idx) => new ZqwlUsbCanFdAnalyzer2 { Index = idx },
                InstanceOrdinal = 1,
                ChannelIndexInInstance = 0,
                GlobalDevIndex = 0,
                AnalyzerSerial = serial ?? string.Empty,
            };

            // If no baud succeeds, the row is still returned, with no responders.
            foreach (uint baud in arbitrationAndDataBaudCandidates.OrderBy(b => b))
            {
                if (!TryProbeBroadcastReadVersion(row.GlobalDevIndex, baud, listenMsPerBaud, trafficRecorder,
                        out List<byte> responderNodes))
                {
                    Thread.Sleep(settleMsBetweenOpens);
                    continue;
                }

                row.AddResponders(baud, responderNodes);
                Thread.Sleep(settleMsBetweenOpens);
                break;
            }

            return new[] { row };
        }

        /// <summary>
        /// When the open fails it returns false with a null serial. Otherwise it reads SerialNumber
        /// while the analyzer is open, then detaches the recorder and closes it before returning.
        /// </summary>
        private static bool TryReadSerialAfterOpen(byte devIndex, uint arbitrationAndDataBaud,
            CanTrafficRecorder trafficRecorder, out string serial)
        {
            serial = null;
            var analyzer = new ZqwlUsbCanFdAnalyzer2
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
                return true;
            }
            finally
            {
                analyzer.TrafficRecorder = null;
                analyzer.Close();
            }
        }

        /// <summary>
        /// Same sequence as the serial read but with a 300 ms timeout: open at the baud for both
        /// phases, run the shared probe, then detach the recorder and close.
        /// </summary>
        private static bool TryProbeBroadcastReadVersion(byte devIndex, uint arbitrationAndDataBaud, int listenMs, CanTrafficRecorder trafficRecorder, out List<byte> responderNodes)
        {
            responderNodes = new List<byte>();
            var analyzer = new ZqwlUsbCanFdAnalyzer2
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
