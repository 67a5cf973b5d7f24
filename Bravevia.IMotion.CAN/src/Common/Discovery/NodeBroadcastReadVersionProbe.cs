/*
 * Sends one broadcast read-version request on an analyzer that is already open and gathers the
 * node IDs that reply. A handler subscribed to FrameCollected keeps only read-version response
 * IDs. A background thread repeatedly calls ReceiveFrames so the handler is fed. Meanwhile the
 * calling thread transmits, sleeps through the listen window, then stops the thread and
 * unsubscribes. The collected frames are then filtered by payload and reduced to distinct node
 * numbers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Bravevia.IMotion.CAN.Common.Device;
using Bravevia.IMotion.CAN.Common.Protocol;

namespace Bravevia.IMotion.CAN.Common.Discovery
{
    /// <summary>在已打开的分析仪上广播 <c>0x01B3</c> 读版本并收集应答节点。</summary>
    public static class NodeBroadcastReadVersionProbe
    {
        /// <summary>
        /// 广播读版本请求，在 <paramref name="listenMs"/>（至少 40 ms）内收集读版本应答，返回去重后的应答节点号。
        /// </summary>
        public static bool TryCollectRespondersOnOpenedAnalyzer(ICANFDAnalyzer analyzer, int listenMs, out List<byte> responderNodes)
        {
            responderNodes = new List<byte>();
            if (analyzer == null || !analyzer.IsOpen)
            {
                return false;
            }

            // The handler may be invoked from the receive thread while the caller reads
            // afterwards, so frames go into a thread-safe bag.
            var bag = new ConcurrentBag<(uint canId, byte[] data)>();
            Action<uint, byte[]> onFrame = (id, data) =>
            {
                if (data == null)
                {
                    return;
                }

                if (!IsReadVersionResponseId(id))
                {
                    return;
                }

                // A copy is stored so the frame stays intact even if the raiser of the event
                // reuses its buffer.
                bag.Add((id, (byte[])data.Clone()));
            };
            analyzer.FrameCollected += onFrame;
            // Set by the calling thread to end the receive loop; the loop checks it once per pass,
            // with a 1 ms sleep between passes.
            bool stopRx = false;
            var th = new Thread(() =>
            {
                while (!stopRx)
                {
                    try
                    {
                        if (analyzer.IsOpen)
                        {
                            analyzer.ReceiveFrames();
                        }
                    }
                    catch
                    {
                        // Any receive exception ends the thread quietly; collection stops, but the
                        // caller's listen wait still runs to the end.
                        return;
                    }

                    Thread.Sleep(1);
                }
            })
            {
                // A background thread does not keep the process alive if it is still running after
                // the 900 ms join.
                IsBackground = true,
                Name = "CanFdDiscoveryRx-" + analyzer.GetType().Name
            };
            th.Start();
            try
            {
                // The request ID is function 0x01B3 above broadcast node 0xFF, giving 0x01B3FF.
                var tx = NodeProtocolIds.BuildCanId(NodeProtocolIds.FuncReadVersion, NodeProtocolIds.BroadcastNode);
                // The body is empty, so the 64-byte field is all zeros, including length byte 0.
                var body = NodeProtocolPayload.BuildBufferWithLengthPrefix(new byte[0]);
                if (!analyzer.Transmit(tx, body))
                {
                    stopRx = true;
                    // On a failed send, the thread is stopped and the handler removed here,
                    // waiting up to 900 ms; the finally block then repeats both steps.
                    th.Join(900);
                    analyzer.FrameCollected -= onFrame;
                    return false;
                }

                // The listen window is at least 40 ms, so a listenMs of 10 still waits 40.
                Thread.Sleep(Math.Max(40, listenMs));
            }
            finally
            {
                stopRx = true;
                th.Join(900);
                analyzer.FrameCollected -= onFrame;
            }

            var seen = new HashSet<byte>();
            foreach (var row in bag)
            {
                // Drops frames whose length prefix overruns the data or whose body is shorter than
                // 3 bytes.
                if (!TryParseReadVersionPayload(row.data, out var _))
                {
                    continue;
                }

                // The node ID is the low byte of the response CAN ID; the HashSet keeps the first
                // occurrence in the bag's enumeration order.
                var node = (byte)(row.canId & 0xFF);
                if (seen.Add(node))
                {
                    responderNodes.Add(node);
                }
            }

            // Returns false when the analyzer is null or closed, when the send fails, or when no
            // valid reply arrived; the out list is empty in each of those cases.
            return responderNodes.Count > 0;
        }

        private static bool IsReadVersionResponseId(uint canId)
        {
            // Takes bits 8 to 27 as the function code; a reply to 0x01B3 carries 0x02B3, whatever
            // node sent it.
            var func = (canId >> 8) & 0xFFFFF;
            return func == NodeProtocolIds.ToResponseFunction(NodeProtocolIds.FuncReadVersion);
        }

        private static bool TryParseReadVersionPayload(byte[] data64, out byte[] versionPayload)
        {
            versionPayload = null;
            if (!NodeProtocolPayload.TryGetPayloadAfterLength(data64, out var pl))
            {
                return false;
            }

            if (pl.Length < 3)
            {
                return false;
            }

            versionPayload = new byte[pl.Length];
            Buffer.BlockCopy(pl, 0, versionPayload, 0, pl.Length);

            return true;
        }
    }
}
