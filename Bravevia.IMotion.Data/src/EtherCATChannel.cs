/*
 * Performs one EtherCAT request/response exchange: stale input is flushed, the whole frame is
 * written, and a single reply is read and length-checked before the exchange counts as a success.
 * Failure messages carry the sent or received bytes as hex.
 */
using System.Linq;

namespace Bravevia.IMotion.Data
{
    //以太控协议层
    public class EtherCATChannel : Channel
    {
        /// <summary>
        /// Hides the base Transmitter with a typed one; the cast would give null for another
        /// transmitter type, but the constructor accepts only EtherCATTransmitter.
        /// </summary>
        public new EtherCATTransmitter Transmitter => base.Transmitter as EtherCATTransmitter;

        public EtherCATChannel(EtherCATTransmitter transmitter) : base(transmitter) { }

        protected override bool Transmit(byte[] buffTx, out byte[] buffRx, out string message)
        {
            Transmitter.FlushBuffer();

            if (buffTx.Length != Transmitter.Write(buffTx, 0, buffTx.Length))
            {
                buffRx = null;
                message = $"发送失败！（{string.Join(" ", buffTx.Select(p => p.ToString("X2")))}）";
                return false;
            }

            // A valid reply has at least 5 bytes, and its first byte plus 4 equals its total
            // length; a first byte of 10 needs 14 bytes. The short-read check runs first, so a
            // short reply is never indexed.
            if (Transmitter.Read(out buffRx, int.MaxValue) < 5 || (buffRx[0] + 4) != buffRx.Length)
            {
                message = $"读取失败！（{(buffRx == null ? "NULL" : string.Join(" ", buffRx.Select(p => p.ToString("X2"))))}）";
                return false;
            }

            message = null;
            return true;
        }
    }
}
