/*
 * Computes the Modbus RTU CRC bit by bit, without a lookup table. Calculate appends the CRC to an
 * outgoing frame, and Validate checks a received frame against its last two bytes.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// Modbus RTU 校验（CRC-16，多项式 0xA001，初值 0xFFFF，低字节在前）
    /// </summary>
    public static class ModbusCrc
    {
        /// <summary>
        /// 计算校验并追加到帧尾，数组长度加2
        /// </summary>
        public static void Calculate(ref byte[] buff)
        {
            var crc = Compute(buff, buff.Length);
            // Resize replaces the array, which is why buff is passed by ref; afterwards the
            // caller's variable points at the longer frame.
            System.Array.Resize(ref buff, buff.Length + 2);
            buff[buff.Length - 2] = (byte)crc;
            buff[buff.Length - 1] = (byte)(crc >> 8);
        }

        /// <summary>
        /// 校验帧尾的两个校验字节
        /// </summary>
        public static bool Validate(byte[] buff)
        {
            // A frame needs at least one data byte plus the two CRC bytes, so anything shorter
            // than three bytes fails.
            if (buff == null || buff.Length < 3)
            {
                return false;
            }
            var crc = Compute(buff, buff.Length - 2);
            return buff[buff.Length - 2] == (byte)crc && buff[buff.Length - 1] == (byte)(crc >> 8);
        }

        private static ushort Compute(byte[] buff, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= buff[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
