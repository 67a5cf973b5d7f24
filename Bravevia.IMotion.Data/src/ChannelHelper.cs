/*
 * Extension methods that pick a protocol channel for a transmitter and run batched parameter reads
 * and writes plus a long-running parameter operation over it. Reads and writes group parameters by
 * axis, send each chunk from Split as one request, and copy the reply status onto every parameter
 * in that chunk. On a non-fatal error they retry the chunk's items one at a time. The timed
 * operation starts a command and polls it until it finishes, fails or ten seconds pass, and its
 * overload swaps the transmitter's read timeout around the call.
 */
using System;
using System.Linq;
using System.Threading;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Data
{
    public static class ChannelHelper
    {
        /// <summary>
        /// EtherCAT transmitters get the EtherCATChannel subclass, which overrides Transmit; every
        /// other transmitter gets the base Channel.
        /// </summary>
        public static Channel GetChannel(this ITransmitter transmitter)
        {
            if (transmitter is EtherCATTransmitter)
                return new EtherCATChannel((EtherCATTransmitter)transmitter);
            return new Channel(transmitter);
        }

        /// <summary>
        /// Returns true only when every chunk is handled without a fatal error; action receives
        /// parameters and values only for chunks that answered with status 0.
        /// </summary>
        public static bool ReadElementsValue<TIndex, TSubIndex, TValue>(this Channel channel, byte axis, ParameterInfo[] infos, Action<ParameterInfo, TValue> action, CommandCode commandCode, int capacity)
        {
            foreach (var axisGroup in infos.GroupBy(p => p.Axis))
            {
                foreach (var tInfos in axisGroup.Split( capacity))
                {
                    // Index and SubIndex are converted to the wire types by Convert.ChangeType, so
                    // a value outside the range of TIndex or TSubIndex throws OverflowException.
                    var tTx = new ReadElementsTx<TIndex, TSubIndex>(commandCode, capacity, axisGroup.Key, tInfos.Select(p => (
                        (TIndex)Convert.ChangeType(p.Index, typeof(TIndex)),
                        (TSubIndex)Convert.ChangeType(p.SubIndex, typeof(TSubIndex)))).ToArray());
                    var tRx = channel.Request<ReadElementsTx<TIndex, TSubIndex>, ReadElementsRx<TValue>>(tTx);
                    // A missing reply becomes -2; otherwise the error byte is read as signed, so
                    // 0x80 and above become negative.
                    var status = tRx == null ? -2 : (int)(sbyte)tRx.ErrorCode;
                    Array.ForEach(tInfos, p => p.Status = status);

                    if (status == 0)
                    {
                        for (var n = 0; n < tInfos.Length; n++)
                        {
                            // Entries are matched to tInfos by position, so the reply must list
                            // its values in request order.
                            action(tInfos[n], tRx.Entries[n]);
                        }
                    }
                    else
                    {
                        // Mask 0xA5 decides whether to abort. A missing reply, -2, gives 0xA4,
                        // which is nonzero, so the whole read stops with false. A status of 2
                        // gives 0, and a chunk of several items is then retried one item at a time
                        // so one bad parameter does not block the rest. A single item that fails
                        // this way returns false.
                        if ((status & 0xA5) != 0)
                        {
                            Array.ForEach(tInfos, p => p.Status = status);
                            return false;
                        }
                        else if (tInfos.Length > 1)
                            Array.ForEach(tInfos, item => ReadElementsValue<TIndex, TSubIndex, TValue>(channel, axis, new[] { item }, action, commandCode, capacity));
                        else
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same chunking, status and retry rules as ReadElementsValue and sends each
        /// parameter's EEPValue; a successful reply carries no body.
        /// </summary>
        public static bool WriteElementsValue<TIndex, TSubIndex>(this Channel channel, byte axis, ParameterInfo[] infos, CommandCode commandCode, int capacity)
        {
            foreach (var axisGroup in infos.GroupBy(p => p.Axis))
            {
                foreach (var tInfos in axisGroup.Split( capacity))
                {
                    var tTx = new WriteElementsTx<TIndex, TSubIndex>(commandCode, capacity, axisGroup.Key, tInfos.Select(p => (
                        (TIndex)Convert.ChangeType(p.Index, typeof(TIndex)),
                        (TSubIndex)Convert.ChangeType(p.SubIndex, typeof(TSubIndex)),
                        p.EEPValue)).ToArray());

                    var tRx = channel.Request<WriteElementsTx<TIndex, TSubIndex>, EmptyProtocolRx>(tTx);
                    var status = tRx == null ? -2 : (int)(sbyte)tRx.ErrorCode;
                    Array.ForEach(tInfos, p => p.Status = status);

                    if (status == 0)
                    {
                        continue;
                    }
                    else
                    {
                        if ((status & 0xA5) != 0)
                        {
                            Array.ForEach(tInfos, p => p.Status = status);
                            return false;
                        }
                        else if (tInfos.Length > 1)
                            Array.ForEach(tInfos, item => WriteElementsValue<TIndex, TSubIndex>(channel, axis, new[] { item }, commandCode, capacity));
                        else
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The first request uses Operate 1. A masked status of 4 is treated as still busy, and
        /// later requests switch to Operate 2 and poll every 50 ms.
        /// </summary>
        public static bool TimeConsumingParameterOperate(this Channel channel, CommandCode commandCode, byte axis, out int result)
        {
            // result stays -2 only when the very first request gets no reply.
            result = -2;
            byte operate = 1;
            // The deadline is ten seconds after the call, measured on the local clock.
            var time = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < time)
            {
                var tRx = channel.Request<TimeConsumingParameterOperateTx, EmptyProtocolRx>(new TimeConsumingParameterOperateTx(commandCode, axis)
                {
                    Operate = operate,
                });

                if (tRx == null)
                {
                    return false;
                }

                // Masking with 0x7f drops the top bit: ErrorCode 0x84 becomes sbyte -124, and -124
                // & 0x7f is 4, the busy code.
                result = ((sbyte)tRx.ErrorCode) & 0x7f;
                if (result == 0)
                {
                    return true;
                }
                else
                {
                    if (result == 4)
                    {
                        // Another poll happens only if 50 ms more still fits before the deadline;
                        // otherwise the busy state is reported as false with result 4.
                        if (DateTime.Now.AddMilliseconds(50) < time)
                        {
                            operate = 2;
                            Thread.Sleep(50);
                            continue;
                        }
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The given read timeout applies to the transmitter for the whole polling loop.
        /// </summary>
        public static bool TimeConsumingParameterOperate(this Channel channel, CommandCode commandCode, byte axis, uint timeout, out int result)
        {
            try
            {
                channel.Transmitter.SetReadTimeout(timeout);
                return channel.TimeConsumingParameterOperate(commandCode, axis, out result);
            }
            finally
            {
                // Runs even if the call throws, so the transmitter always leaves here with a 500
                // read timeout, not the value it had before.
                channel.Transmitter.SetReadTimeout(500);
            }
        }
    }
}
