/*
 * Splits a raw Modbus reply into address, function code and body. Valid records whether the frame
 * passed the CRC check and the subclass parser accepted it.
 */
using System;

namespace Bravevia.IMotion.Data
{
    public class ModbusCommunicationResponseModel : IDeserialize
    {
        public byte Address { get; private set; }
        public byte FuncCode { get; private set; }
        public byte[] Data { get; private set; }
        public bool Valid { get; private set; }

        public ModbusCommunicationResponseModel(byte[] buffer)
        {
            // A frame shorter than 4 bytes or with a bad CRC leaves every property at its default:
            // Valid is false and Data is null.
            if (buffer != null && buffer.Length >= 4 && ModbusCrc.Validate(buffer))
            {
                this.Address = buffer[0];
                this.FuncCode = buffer[1];
                // The body leaves out the first two bytes and the two trailing CRC bytes, so an
                // 8-byte frame gives a 4-byte body.
                this.Data = new byte[buffer.Length - 4];
                Array.ConstrainedCopy(buffer, 2, this.Data, 0, this.Data.Length);
                // Deserialize is virtual and is called from this constructor, so a subclass
                // override runs before the subclass constructor body; the parsers here use only
                // the buffer passed in.
                this.Valid = this.Deserialize(this.Data);
            }
        }

        /// <summary>
        /// The base class accepts any body.
        /// </summary>
        public virtual bool Deserialize(byte[] buffer)
        {
            return true;
        }
    }
}
