/*
 * Treats each serial port that identifies as SLCAN as one CAN FD channel and probes it for
 * ReadVersion responders. Port names are sorted, identified one at a time and capped at 255, so
 * each row's position fits the byte GlobalDevIndex. All rows are built first. Each row is then
 * probed by opening a new analyzer by that index at each baud, lowest first, until one probe
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Bravevia.IMotion.CAN.Common.Device;
using Bravevia.IMotion.CAN.Common.Discovery;

namespace Bravevia.IMotion.CAN.Common.Discovery
{
    /// <summary>
    /// SLCAN（CANable 2.0 等）COM 端口发现实现；菜单文案见 <see cref="SlcanCanFdDiscoveryProvider.VendorMenuCaption"/>。
    /// </summary>
    public sealed class SlcanCanFdDiscoveryProvider : ICanFdChannelDiscoveryProvider
    {
        private const string VendorMenuCaption = "SLCAN·CANable2（normaldotcom）";

        public IReadOnlyList<DiscoveredCanFdChannelRow> DiscoverChannels(
            IReadOnlyList<uint> arbitrationAndDataBaudCandidates,
            int listenMsPerBaud = 260,
            int settleMsBetweenOpens = 35,
            CanTrafficRecorder trafficRecorder = null)
        {
            if (arbitrationAndDataBaudCandidates == null || arbitrationAndDataBaudCandidates.Count == 0)
                return new List<DiscoveredCanFdChannelRow>();

            var ports = new List<(string Name, string BestEffortLabel)>();
            // The sort fixes the index assignment. Under ordinal ignore-case, COM10, com3 and COM4
            // stay in that order because '1' sorts before '3' character by character.
            foreach (string name in System.IO.Ports.SerialPort.GetPortNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            {
                if (!SlcanCanFdAnalyzer.TryIdentifySlcanPort(name, out string label))
                    continue;
                ports.Add((name, label ?? string.Empty));
                // Stops after 255 identified ports, so indices 0 to 254 fit in a byte.
                if (ports.Count >= 255)
                    break;
            }

            if (ports.Count == 0)
                return new List<DiscoveredCanFdChannelRow>();

            var rows = new List<DiscoveredCanFdChannelRow>(ports.Count);
            for (int i = 0; i < ports.Count; i++)
            {
                var tuple = ports[i];
                string portName = tuple.Name;
                string serial = tuple.BestEffortLabel;
                // The analyzer is created from this index alone; no port name is passed to it.
                byte globalDevIndex = (byte)i;

                string display = string.Format(CultureInfo.InvariantCulture,
                    "SLCAN·{0}", portName);

                rows.Add(new DiscoveredCanFdChannelRow
                {
                    ChannelDisplayLabel = display,
                    VendorSupportMenuCaption = VendorMenuCaption,
                    CreateAnalyzer = (byte idx) => new SlcanCanFdAnalyzer { Index = idx },
                    InstanceOrdinal = i + 1,
                    ChannelIndexInInstance = 0,
                    GlobalDevIndex = globalDevIndex,
                    AnalyzerSerial = string.IsNullOrEmpty(serial) ? portName : portName + " " + serial,
                });
            }

            foreach (var row in rows)
            {
                // A failed attempt sleeps and moves to the next baud. The first success records
                // responders and ends the loop.
                foreach (uint baud in arbitrationAndDataBaudCandidates.OrderBy(b => b))
                {
                    if (!TryProbeBroadcastReadVersion(row.GlobalDevIndex, baud, listenMsPerBaud,
                            trafficRecorder, out List<byte> responderNodes))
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
        /// Returns false if the analyzer cannot open at the baud, which is used for both phases.
        /// Otherwise the shared probe decides the result, and the finally detaches the recorder and
        /// closes the analyzer.
        /// </summary>
        private static bool TryProbeBroadcastReadVersion(
            byte devIndex,
            uint arbitrationAndDataBaud,
            int listenMs,
            CanTrafficRecorder trafficRecorder,
            out List<byte> responderNodes)
        {
            responderNodes = new List<byte>();
            var analyzer = new SlcanCanFdAnalyzer
            {
                Index = devIndex,
                SuppressTransmitErrorDialog = true,
                Timeout = 300,
            };

            analyzer.TrafficRecorder = trafficRecorder;
            if (!analyzer.Open(arbitrationAndDataBaud, arbitrationAndDataBaud))
                return false;

            try
            {
                return NodeBroadcastReadVersionProbe.TryCollectRespondersOnOpenedAnalyzer(
                    analyzer, listenMs, out responderNodes);
            }
            finally
            {
                analyzer.TrafficRecorder = null;
                analyzer.Close();
            }
        }
    }
}
