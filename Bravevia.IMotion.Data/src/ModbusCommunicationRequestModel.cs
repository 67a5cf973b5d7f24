/*
 * Base class for Modbus requests: subclasses supply the body through Serialize, and ToByteArray
 * puts the address and function code in front, then lets ModbusCrc finish the frame.
 */
using System;

namespace Bravevia.IMotion.Data
{
    public abstract class ModbusCommunicationRequestModel : ISerialize
    {
        public byte Address { get; }
        public byte FuncCode { get; }

        protected ModbusCommunicationRequestModel(byte address, byte funcCode)
        {
            this.Address = address;
            this.FuncCode = funcCode;
        }
        public abstract byte[] Serialize();

        public byte[] ToByteArray()
        {
            var data = this.Serialize();
            var buff = new byte[2 + data.Length];
            buff[0] = this.Address;
            buff[1] = this.FuncCode;

            Array.ConstrainedCopy(data, 0, buff, 2, data.Length);
            // buff is passed by ref, so the frame returned is whatever array Calculate leaves in
            // it.
            ModbusCrc.Calculate(ref buff);
            return buff;
        }
    }
}
