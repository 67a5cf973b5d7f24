/*
 * Sends one Modbus RTU request over the transmitter and rebuilds the reply in two reads: first a
 * 3-byte head, then a tail whose size the head decides. The transmitter is opened on demand and
 * flushed before each write, so a stale reply is not taken as the answer to this request. Any
 * exception is logged and reported as false.
 */
using System;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// Modbus RTU 通道：发送请求帧，按功能码取应答帧
    /// </summary>
    public class ModbusChannel
    {
        /// <summary>
        /// 通讯管理器
        /// </summary>
        public ITransmitter Transmitter { get; protected set; }

        /// <summary>
        /// 从站地址
        /// </summary>
        public byte SlaveAddress { get; set; }

        /// <summary>
        /// 同步请求：应答须有效，且地址与功能码与请求相同
        /// </summary>
        public bool Request<TResponse>(ModbusCommunicationRequestModel request, out TResponse response)
            where TResponse : ModbusCommunicationResponseModel
        {
            response = null;
            try
            {
                if (Transmitter == null || (!Transmitter.IsOpen && !Transmitter.Open()))
                {
                    return false;
                }
                var buffTx = request.ToByteArray();
                Transmitter.FlushBuffer();
                if (Transmitter.Write(buffTx, 0, buffTx.Length) != buffTx.Length)
                {
                    return false;
                }
                // 地址、功能码与第三个字节决定帧长：异常应答5字节，读功能 5+字节数，写功能8字节
                if (Transmitter.Read(out var head, 3) < 3)
                {
                    return false;
                }
                // Worked example: head 01 03 04 (a read with 4 data bytes) gives rest 6, a 9-byte
                // frame. A head of 01 83 with the error bit set gives rest 2, a 5-byte frame. A
                // head of 01 06 gives rest 5, an 8-byte frame.
                int rest = (head[1] & 0x80) != 0 ? 2 : head[1] <= 0x04 ? head[2] + 2 : 5;
                if (Transmitter.Read(out var tail, rest) < rest)
                {
                    return false;
                }
                var buffRx = new byte[3 + rest];
                Array.Copy(head, 0, buffRx, 0, 3);
                Array.Copy(tail, 0, buffRx, 3, rest);
                // TResponse must have a constructor that takes the frame bytes; otherwise
                // CreateInstance throws and the catch returns false.
                response = (TResponse)Activator.CreateInstance(typeof(TResponse), buffRx);
                return response.Valid && response.Address == request.Address && response.FuncCode == request.FuncCode;
            }
            catch (Exception ex)
            {
                LogHelper.Error("Modbus收发数据错误", ex.Message, LogLevel.Error);
                return false;
            }
        }
    }
}
